/*
 * Backs a work-order details screen. Initialize loads a ticket by TicketID from the local
 * DataManager and maps it into WorkOrderData, then loads its priced line items in LineCounter
 * order, the materials required under them and whether any attachment exists. Item detail pages
 * and the price book selector send MessagingCenter messages, subscribed in the constructor, that
 * add, edit or delete entries in WorkTicketItems and MaterialRequiredList and mark the page as
 * changed through IsSaveVisible. Save recalculates totals with the ticket service and checks the
 * amount range, then builds a database ticket, sends it online or queues it offline, writes it
 * locally and runs Initialize again. Several navigation actions save first in edit mode and move
 * on only when Save returns true. Integer tap counters stop an action from running again while it
 * is still in progress.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Windows.Input;
using System.Collections.Generic;
using FSMobileApp.Models.Ticket;
using System.Threading.Tasks;
using System.Linq;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Models;
using EvleLio.Utils;
using EvleLio.Entity.FS;
using System.Collections.ObjectModel;
using FSMobileApp.Extension;
using FSMobileApp.Services.WorkTicket;
using EvleLio.Models;
using FSMobileApp.Helpers;
using FSMobileApp.Services.Ticket;
using EvleLio.DatabaseService.FS;
using EvleLio.Extension;
using FSMobileApp.Services.ServiceAgreement;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Views;
using ServiceAgreement = FSMobileApp.Models.ServiceAgreements.ServiceAgreement;
using ServiceAgreementItem = EvleLio.Entity.FS.ServiceAgreementItem;
using CodeTypeSystem = EvleLio.Entity.FS.CodeTypeSystem;
using Payment = FSMobileApp.Models.Ticket.Payment;
using PaidDetail = FSMobileApp.Models.Ticket.PaidDetail;

namespace FSMobileApp.ViewModels
{
    public class WorkOrderDetailsViewModel : ViewModelBase
    {
        private readonly IWorkTicketService workTicketService;
        private readonly IServiceAgreementService serviceAgreementService;
        private readonly ITicketService ticketService;
        /// <summary>
        /// Active agreements for the work order's job site. Initialize loads them and uses an empty
        /// list when the service returns null. Price-override handling adds and removes entries,
        /// matching them by ServiceAgreementItemID.
        /// </summary>
        public List<ServiceAgreement>? ActiveServiceAgreements;
        /// <summary>
        /// Each tap counter guards one action: 0 means idle, and the action increments it on entry
        /// and returns at once if it is already nonzero. The constructor sets all of them to 1, so
        /// the guarded actions stay blocked until Initialize resets them to 0. totalPageTaps is
        /// only ever assigned.
        /// </summary>
        private int saveTaps;
        private int backTaps;
        private int totalPageTaps;
        private int imageTaps;
        private int priceBookSelectorTaps;
        private int navigateDetailTaps;

        public double HeaderContentSpacing
        {
            get
            {
                // Android gets 10 units of spacing between the header and the content, and other
                // platforms get 0.
                return (Device.RuntimePlatform == Device.Android) ? 10 : 0;
            }
        }

        private string? issuesFound;
        public string? IssuesFound
        {
            get
            {
                return issuesFound;
            }
            set
            {
                // The text is copied into WorkTicket.Issue, and the save button is shown only when
                // the text differs from the ticket's current value. Because of that check,
                // Initialize can assign the loaded issue without marking the page as changed.
                issuesFound = value;

                if (WorkTicket?.Issue != value)
                {
                    IsSaveVisible = true;
                    WorkTicket!.Issue = value;
                }

                RaisePropertyChanged(() => IssuesFound);
            }
        }

        public ICommand BackPressed
        {
            get
            {
                // Each read of a command property builds a new Command, and the work is delegated
                // to the matching method.
                return new Command(async () =>
                {
                    await BackToHomePressed();
                });
            }
        }

        public ICommand PricebookSelectorCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await NavigateToPriceSelector();
                });
            }
        }

        public ICommand ItemDetailCommand
        {
            get
            {
                // The bound item is passed in as the command parameter, and NavigateToItemDetail
                // chooses the detail page from its ItemType.
                return new Command<WorkTicketItem>(async (WorkTicketItem item) =>
                {
                    await NavigateToItemDetail(item);
                });
            }
        }

        public ICommand OpenNoteCommand
        {
            get
            {
                return new Command<WorkTicketItem>((WorkTicketItem item) =>
                {
                    OpenNotePopup(item);
                });
            }
        }

        private string? popupLongText;
        public string? PopupLongText
        {
            get
            {
                return popupLongText;
            }
            set
            {
                popupLongText = value;
                RaisePropertyChanged(() => PopupLongText);
            }
        }

        public ICommand DeleteItemCommand
        {
            get
            {
                // This command only starts the decision flow in DeleteItem. The removal itself
                // happens through DeleteCommand or the delete messages.
                return new Command<WorkTicketItem>(async (WorkTicketItem item) =>
                {
                    await DeleteItem(item);
                });
            }
        }

        private int itemsCount;
        public int ItemsCount
        {
            get
            {
                return itemsCount;
            }
            set
            {
                itemsCount = value;
                RaisePropertyChanged(() => ItemsCount);
            }
        }

        private ObservableCollection<WorkTicketItem>? workTicketItems;
        public ObservableCollection<WorkTicketItem>? WorkTicketItems
        {
            get
            {
                return workTicketItems;
            }
            set
            {
                workTicketItems = value;
                // Assigning a new collection also refreshes ItemsCount, counting null as 0. Add
                // and Remove on the same collection do not run this setter, so the methods that
                // change the list set ItemsCount themselves.
                ItemsCount = workTicketItems?.Count ?? 0;
                RaisePropertyChanged(() => WorkTicketItems);
                RaisePropertyChanged(() => ItemsCount);
            }
        }

        private bool editable;
        public bool Editable
        {
            get
            {
                return editable;
            }
            set
            {
                editable = value;
                RaisePropertyChanged(() => Editable);
            }
        }

        private WorkOrderMode mode;
        public WorkOrderMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
                RaisePropertyChanged(() => Mode);
            }
        }

        private bool iseditable;
        public bool IsEditable
        {
            get
            {
                return iseditable;
            }
            set
            {
                iseditable = value;
                RaisePropertyChanged(() => IsEditable);
            }
        }

        private string? pageTitle;
        public string? PageTitle
        {
            get
            {
                return pageTitle;
            }
            set
            {
                pageTitle = value;
                RaisePropertyChanged(() => PageTitle);
            }
        }

        private Guid ticketID;
        public Guid TicketID
        {
            get
            {
                return ticketID;
            }
            set
            {
                ticketID = value;
                RaisePropertyChanged(() => TicketID);
            }
        }

        private ObservableCollection<MaterialsRequired>? materialRequiredList;
        public ObservableCollection<MaterialsRequired>? MaterialRequiredList
        {
            get
            {
                return materialRequiredList;
            }
            set
            {
                materialRequiredList = value;
                RaisePropertyChanged(() => MaterialRequiredList);
            }
        }

        private string? noteText;
        public string? NoteText
        {
            get
            {
                return noteText;
            }
            set
            {
                noteText = value;
                RaisePropertyChanged(() => NoteText);
            }
        }

        private bool notePopup;
        public bool NotePopup
        {
            get
            {
                return notePopup;
            }
            set
            {
                notePopup = value;
                RaisePropertyChanged(() => NotePopup);
            }
        }

        private WorkTicket? workTicket;
        public WorkTicket? WorkTicket
        {
            get
            {
                return workTicket;
            }
            set
            {
                workTicket = value;
                RaisePropertyChanged(() => WorkTicket);
            }
        }

        private string? operationText;
        public string? OperationText
        {
            get
            {
                return operationText;
            }
            set
            {
                operationText = value;
                RaisePropertyChanged(() => OperationText);
                // Editable is raised together with OperationText so that controls bound to either
                // value refresh when the Edit/Save label changes.
                RaisePropertyChanged(() => Editable);
            }
        }

        private string? deleteMessage;
        public string? DeleteMessage
        {
            get
            {
                return deleteMessage;
            }
            set
            {
                deleteMessage = value;
                RaisePropertyChanged(() => DeleteMessage);
            }
        }

        private string? deleteTitle;
        public string? DeleteTitle
        {
            get
            {
                return deleteTitle;
            }
            set
            {
                deleteTitle = value;
                RaisePropertyChanged(() => DeleteTitle);
            }
        }

        private string? cancelTitle;
        public string? CancelTitle
        {
            get
            {
                return cancelTitle;
            }
            set
            {
                cancelTitle = value;
                RaisePropertyChanged(() => CancelTitle);
            }
        }
        /// <summary>
        /// True when the popup only reports that the item cannot be deleted and offers OK. False
        /// when it asks the user to confirm the deletion.
        /// </summary>
        private bool showNotDeletePopup;
        public bool ShowNotDeletePopup
        {
            get
            {
                return showNotDeletePopup;
            }
            set
            {
                showNotDeletePopup = value;
                RaisePropertyChanged(() => ShowNotDeletePopup);
            }
        }
        /// <summary>
        /// DeleteItem sets this before any of its checks. The completed-item branch deletes it
        /// directly, without the popup.
        /// </summary>
        private WorkTicketItem? itemToDelete;
        public WorkTicketItem? ItemToDelete
        {
            get
            {
                return itemToDelete;
            }
            set
            {
                itemToDelete = value;
                RaisePropertyChanged(() => ItemToDelete);
            }
        }

        private bool showItemPopup;
        public bool ShowItemPopup
        {
            get
            {
                return showItemPopup;
            }
            set
            {
                showItemPopup = value;
                RaisePropertyChanged(() => ShowItemPopup);
            }
        }

        /// <summary>
        /// Works as the unsaved-changes flag. Save does nothing and returns true while it is false,
        /// and BackToHomePressed then pops straight to the dashboard.
        /// </summary>
        private bool isSaveVisible;
        public bool IsSaveVisible
        {
            get
            {
                return isSaveVisible;
            }
            set
            {
                isSaveVisible = value;

                RaisePropertyChanged(() => IsSaveVisible);
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return new Command<WorkTicketItem>(async (WorkTicketItem Item) =>
                {
                    // Closes the confirmation popup, shows the busy indicator and waits 100 ms so
                    // the indicator can appear before the item is removed.
                    ShowItemPopup = false;
                    IsBusy = true;
                    await Task.Delay(100);
                    await Delete(Item);
                    IsBusy = false;
                });
            }
        }
        public ICommand CancelCommand
        {
            get
            {
                return new Command(() =>
                {
                    // Only closes the popup; ItemToDelete keeps its value.
                    ShowItemPopup = false;
                });
            }
        }

        private Models.Ticket.Ticket? workOrderData;
        public Models.Ticket.Ticket? WorkOrderData
        {
            get
            {
                return workOrderData;
            }
            set
            {
                workOrderData = value;
                RaisePropertyChanged(() => WorkOrderData);
            }
        }

        public ICommand ImagesCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await NavigateToImagesView();
                });
            }
        }

        private bool editTextPopup;
        public bool EditTextPopup
        {
            get
            {
                return editTextPopup;
            }
            set
            {
                editTextPopup = value;
                RaisePropertyChanged(() => EditTextPopup);
            }
        }

        public ICommand EditCommand
        {
            get
            {
                return new Command(() =>
                {
                    // Copies the current issue text into the popup editor; this command does not
                    // write it back.
                    EditTextPopup = true;
                    PopupLongText = IssuesFound;
                });
            }
        }

        public ICommand MBCustomerInformationCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Option numbers 1, 3 and 5 choose the customer information, materials
                    // required and finish-and-pay pages in NavigateToSpecificView.
                    await NavigateToSpecificView(1);
                });
            }
        }

        public ICommand MBMaterialsRequiredCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await NavigateToSpecificView(3);
                });
            }
        }

        public ICommand MBFinishPayCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await NavigateToSpecificView(5);
                });
            }
        }

        private bool isAttachmentExist;
        public bool IsAttachmentExist
        {
            get
            {
                return isAttachmentExist;
            }
            set
            {
                isAttachmentExist = value;
                RaisePropertyChanged(() => IsAttachmentExist);
            }
        }


        private bool isPriceOverride;
        public bool IsPriceOverride
        {
            get { return isPriceOverride; }
            set
            {
                isPriceOverride = value;
                // Setting true starts AddPriceOverrideAgreementToList without awaiting it, so the
                // agreement can be added after the property change has been raised.
                if (value)
                {
                    AddPriceOverrideAgreementToList();
                }
                RaisePropertyChanged(() => IsPriceOverride);
            }
        }

        private async Task AddPriceOverrideAgreementToList()
        {
            // Uses the first item flagged as the price-override source. It then adds that item's
            // agreement with IsPriceOverride set, unless ActiveServiceAgreements already holds an
            // entry with the same ServiceAgreementItemID, so the list never gets a duplicate of
            // it.
            var item = WorkTicketItems?.FirstOrDefault(x => x.IsUsedToOverridePrice);
            var serviceAgreement = await GetServiceAgreementFromWorkTicketItemId(item.ID);
            if (serviceAgreement != null && ActiveServiceAgreements.FirstOrDefault(x => x.ServiceAgreementItemID == serviceAgreement.ServiceAgreementItemID) == null)
            {
                serviceAgreement.IsPriceOverride = true;
                ActiveServiceAgreements.Add(serviceAgreement);
            }
        }

        private bool isPriceOverrideTextVisibility;
        public bool IsPriceOverrideTextVisibility
        {
            get { return isPriceOverrideTextVisibility; }
            set
            {
                isPriceOverrideTextVisibility = value;
                RaisePropertyChanged(() => IsPriceOverrideTextVisibility);
            }
        }

        public WorkOrderDetailsViewModel(IWorkTicketService workTicketService, ITicketService ticketService, IServiceAgreementService serviceAgreementService)
        {
            this.workTicketService = workTicketService;
            this.ticketService = ticketService;
            this.serviceAgreementService = serviceAgreementService;
            // Starts every guard at 1, which blocks the guarded actions until Initialize ends and
            // sets them back to 0.
            saveTaps = backTaps = totalPageTaps = imageTaps = priceBookSelectorTaps = navigateDetailTaps = 1;

            // Each subscription is removed before it is added so this instance registers only one
            // handler per message name and sender type. Here a new item chosen in the price book
            // selector is appended to the list.
            MessagingCenter.Unsubscribe<PriceBookSubCategorySelectorViewModel, WorkTicketItem>(this, "PriceBookItemAdd");
            MessagingCenter.Subscribe<PriceBookSubCategorySelectorViewModel, WorkTicketItem>(this, "PriceBookItemAdd", (sender, arg) =>
            {
                NewWorkOrderItem(arg);
            });

            MessagingCenter.Unsubscribe<PriceBookSubCategorySelectorViewModel, MaterialsRequired>(this, "MaterialItemAdd");
            // Materials picked together with a price book item are added to MaterialRequiredList,
            // once per ID.
            MessagingCenter.Subscribe<PriceBookSubCategorySelectorViewModel, MaterialsRequired>(this, "MaterialItemAdd", (sender, arg) =>
            {
                AddMaterialItemAssociateToList(arg);
            });

            MessagingCenter.Unsubscribe<LabourItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail");
            // "PriceBookItemDetail" is subscribed for the labour, service, material and service
            // agreement detail view models. Each copies the edited values onto the matching list
            // item.
            MessagingCenter.Subscribe<LabourItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail", async (sender, arg) =>
            {
                await ModifyWorkOrderItem(arg);
            });

            MessagingCenter.Unsubscribe<ServiceItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail");
            MessagingCenter.Subscribe<ServiceItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail", async (sender, arg) =>
            {
                await ModifyWorkOrderItem(arg);
            });

            MessagingCenter.Unsubscribe<MaterialItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail");
            MessagingCenter.Subscribe<MaterialItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail", async (sender, arg) =>
            {
                await ModifyWorkOrderItem(arg);
            });

            MessagingCenter.Unsubscribe<ServiceItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem");
            // The delete messages repeat DeleteCommand's steps: busy on, 100 ms delay, Delete,
            // busy off. The labour and service agreement view models send the same
            // "DeleteServiceWorkTicketItem" name as the service view model.
            MessagingCenter.Subscribe<ServiceItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem", async (sender, arg) =>
            {
                IsBusy = true;
                await Task.Delay(100);
                await Delete(arg);
                IsBusy = false;
            });

            MessagingCenter.Unsubscribe<MaterialItemViewModel, WorkTicketItem>(this, "DeleteMaterialWorkTicketItem");
            MessagingCenter.Subscribe<MaterialItemViewModel, WorkTicketItem>(this, "DeleteMaterialWorkTicketItem", async (sender, arg) =>
            {
                IsBusy = true;
                await Task.Delay(100);
                await Delete(arg);
                IsBusy = false;
            });

            MessagingCenter.Unsubscribe<LabourItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem");
            MessagingCenter.Subscribe<LabourItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem", async (sender, arg) =>
            {
                IsBusy = true;
                await Task.Delay(100);
                await Delete(arg);
                IsBusy = false;
            });

            MessagingCenter.Unsubscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem");
            MessagingCenter.Subscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem", async (sender, arg) =>
            {
                IsBusy = true;
                await Task.Delay(100);
                await Delete(arg);
                IsBusy = false;
            });

            MessagingCenter.Unsubscribe<ServiceItemDetailView, WorkTicketItem>(this, "UpdateRequiredQty");
            // Quantity changes from the service or material detail views rescale the materials
            // attached to that item.
            MessagingCenter.Subscribe<ServiceItemDetailView, WorkTicketItem>(this, "UpdateRequiredQty", (sender, arg) =>
            {
                UpdateRequiredQtyOfMaterials(arg);
            });

            MessagingCenter.Unsubscribe<MaterialItemDetailsView, WorkTicketItem>(this, "UpdateRequiredQty");
            MessagingCenter.Subscribe<MaterialItemDetailsView, WorkTicketItem>(this, "UpdateRequiredQty", (sender, arg) =>
            {
                UpdateRequiredQtyOfMaterials(arg);
            });


            MessagingCenter.Unsubscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail");
            MessagingCenter.Subscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail", async (sender, arg) =>
            {
                await ModifyWorkOrderItem(arg);
            });
            MessagingCenter.Unsubscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "ServiceAgreementItemQuickAdd");
            MessagingCenter.Subscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "ServiceAgreementItemQuickAdd", (sender, arg) =>
            {
                // Quick-add messages with a null payload are ignored.
                if (arg != null)
                {
                    NewWorkOrderItem(arg);
                }
            });

            MessagingCenter.Unsubscribe<PriceBookSubCategorySelectorViewModel, int>(this, "UpdateItemCountTicketItems");
            MessagingCenter.Subscribe<PriceBookSubCategorySelectorViewModel, int>(this, "UpdateItemCountTicketItems", (sender, arg) =>
            {
                // The selector's item count replaces ItemsCount directly, without touching
                // WorkTicketItems.
                ItemsCount = arg;
            });
        }

        public async Task PriceOverride(Guid workTicketItemID)
        {
            // The item is flagged before the agreement lookup. If no agreement is found, the flag
            // stays set but IsPriceOverride is not recomputed.
            setPriceOverrideBoolToWorkTicketItem(workTicketItemID, true);

            var serviceAgreement = await GetServiceAgreementFromWorkTicketItemId(workTicketItemID);

            if (serviceAgreement != null)
            {
                // ApplyPriceOverride gets a new list that holds the same item objects, so changes
                // it makes to those items show up in WorkTicketItems.
                await Utility.ApplyPriceOverride(WorkTicketItems?.ToList(), serviceAgreement);

                // Recomputes IsPriceOverride from the flag on this item and marks the page as
                // changed.
                SetPriceOverrideID(workTicketItemID);
            }
        }

        /// <summary>
        /// Maps a line item to its service agreement in two steps. First it finds the local
        /// ServiceAgreementItem whose PriceBookItemID equals the item's PriceBookItemID. Then it
        /// fetches the agreement by that agreement item's ID through a newly resolved
        /// IServiceAgreementService. It returns null when the item is not in WorkTicketItems or no
        /// agreement item matches.
        /// </summary>
        private async Task<ServiceAgreement?> GetServiceAgreementFromWorkTicketItemId(Guid workTicketItemID)
        {
            ServiceAgreement? serviceAgreement = null;
            {
                var workTicketItem = WorkTicketItems?.FirstOrDefault(x => x.ID == workTicketItemID);
                if (workTicketItem != null)
                {
                    ServiceAgreementItem? serviceAgreementItem = await DataManager.Instance.ServiceAgreementItemService.Get(x => x.PriceBookItemID == workTicketItem.PriceBookItemID);
                    if (serviceAgreementItem != null)
                    {
                        serviceAgreement = await ViewModelLocator.Resolve<IServiceAgreementService>()?.GetServiceAgreementByID(serviceAgreementItem.ID);
                    }
                }
            }
            return serviceAgreement;
        }

        private void setPriceOverrideBoolToWorkTicketItem(Guid workTicketItemID, bool isPriceOverride)
        {
            var item = WorkTicketItems?.FirstOrDefault(x => x.ID == workTicketItemID);
            if (item != null)
            {
                item.IsUsedToOverridePrice = isPriceOverride;
            }
        }

        private void UpdateRequiredQtyOfMaterials(WorkTicketItem arg)
        {
            // Upper limit for a scaled required quantity of a service item's materials.
            int RequiredQuantityMax = 9999;
            // Labour items carry no materials, so they are skipped.
            if (arg != null && arg!.ItemType != (int)ConstantVariables.PriceBookItemType.LaborItem)
            {
                if (MaterialRequiredList?.Count > 0)
                {
                    // A material belongs to the item when its ParentPriceBookItemID equals the
                    // item's ID and its ParentLineCounter text parses to the item's LineCounter.
                    // Both must match, so the same price book item on two lines keeps separate
                    // material sets.
                    List<MaterialsRequired>? materialList = MaterialRequiredList?.Where(x => x?.ParentPriceBookItemID == arg?.ID && arg?.LineCounter == Convert.ToInt32(x?.ParentLineCounter)).ToList();

                    for (int i = 0; i < materialList?.Count; i++)
                    {
                        if (arg!.ItemType == (int)ConstantVariables.PriceBookItemType.ServiceItem)
                        {
                            // Materials whose InitialRequired is 0 keep their current Required
                            // value.
                            if (materialList[i]?.InitialRequired != 0)
                            {
                                // Required is InitialRequired times the item quantity, capped at
                                // 9999. For example, 2 × 3 gives 6, while 2500 × 5 = 12500 is
                                // capped to 9999.
                                materialList[i].Required = Convert.ToDecimal(materialList[i]?.InitialRequired * arg.Quantity > RequiredQuantityMax ? RequiredQuantityMax : materialList[i]?.InitialRequired * arg.Quantity);
                            }
                        }
                        else if (arg.ItemType == (int)ConstantVariables.PriceBookItemType.MaterialItem)
                        {
                            // For a material item the material's Required simply follows the
                            // item's quantity.
                            materialList[i].Required = Convert.ToDecimal(arg!.Quantity);
                        }

                    }
                }
            }
        }

        #region Navigation
        public override async Task Initialize(object navigationData)
        {
            // Starts from an empty item list and the Edit label, so the bound views clear while
            // data loads. Only WorkOrder navigation data loads anything; any other value just
            // reopens the tap guards.
            IsBusy = true;
            WorkTicketItems = new ObservableCollection<WorkTicketItem>();
            OperationText = "Edit";
            Editable = false;
            WorkOrder? data = navigationData as WorkOrder;

            if (data != null)
            {
                Mode = data.WorkOrderMode;
                // Only Edit mode allows saving on navigation; View mode never calls Save from this
                // page.
                IsEditable = Mode == WorkOrderMode.Edit;

                TicketID = data.TicketID;
                // Estimate work orders show the estimate option row. The two menu flags turn off
                // the estimate menu and the customer estimate menu for them.
                EstimateOptionRowHeight = data.WorkOrderType == WorkOrderType.Estimate;
                MenuHeightForEstimateWorkOrder = !(data.WorkOrderType == WorkOrderType.Estimate);
                MenuHeighForEstimateForCustomer = false;

                WorkTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(TicketID);

                if (WorkTicket != null)
                {
                    // WorkOrderData is an auto-mapped copy of the ticket. Totals and saving use
                    // it, while WorkTicket keeps the loaded entity.
                    WorkOrderData = WorkTicket.ToAutoMap<Models.Ticket.Ticket>();
                    PageTitle = WorkTicket.TicketNumber;
                    // Builds "number - site name". The separator is added only when the number is
                    // not empty, so a ticket without a number shows just the site name.
                    PageTitle += (string.IsNullOrEmpty(PageTitle) ? string.Empty : " - ");
                    PageTitle += Convert.ToString(WorkTicket.JobSite?.DisplayName);
                    IssuesFound = WorkTicket.Issue;
                }
                // Agreements are looked up by WorkOrderData's job site, which stays null when the
                // ticket was not found.
                ActiveServiceAgreements = await serviceAgreementService?.GetActiveServiceAgreements(WorkOrderData?.JobSite?.ID);
                ActiveServiceAgreements ??= new List<ServiceAgreement>();

                List<WorkTicketItemModel>? TempWorkTicketItems = await DataManager.Instance.WorkTicketService.GetWorkTicketPriceBookItemByTicketID(TicketID);

                // Items are ordered by LineCounter, which DeleteWorkOrderItem later renumbers to
                // stay consecutive from 1.
                WorkTicketItems = TempWorkTicketItems != null ? TempWorkTicketItems.ToAutoMap<List<WorkTicketItem>>().OrderBy(x => x.LineCounter).ToObservableCollection() : new ObservableCollection<WorkTicketItem>();

                // Goes through the property setter, so when any item is already flagged,
                // AddPriceOverrideAgreementToList runs and adds its agreement.
                IsPriceOverride = WorkTicketItems?.Any(x => x.IsUsedToOverridePrice) ?? false;

                foreach (WorkTicketItem item in WorkTicketItems)
                {
                    // Service agreement lines are set to the Completed work status on every load,
                    // with their code and IDs looked up. Every item's ActualSellingPrice is then
                    // recomputed.
                    if (item.ItemType == WorkTicketItemType.ServiceAgreement)
                    {
                        item.WorkStatusName = "Completed";
                        item.WorkStatusCode = ConstantVariables.GetStatus(item.WorkStatusName);
                        item.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(item.WorkStatusName);
                        item.StatusID = await DataManager.Instance.TicketItemService.GetStatusId();
                    }
                    item.ActualSellingPrice = item.CalculateSellingPrice();
                }

                SetPriceOverrideTextVisiblity();

                Tuple<List<WorkTicketMaterialItemModel>, string, string>? TempMaterialRequiredList = await DataManager.Instance.WorkTicketService.GetWorkTicketMaterialItemByTicketID(TicketID);
                if (TempMaterialRequiredList?.Item1?.Count > 0)
                {
                    // Entries with a negative Required are dropped before mapping. When the query
                    // returns no entries, MaterialRequiredList keeps whatever it held before.
                    TempMaterialRequiredList?.Item1?.RemoveAll(x => x.Required < 0);
                    MaterialRequiredList = TempMaterialRequiredList != null ? TempMaterialRequiredList.Item1.ToAutoMap<List<MaterialsRequired>>().ToObservableCollection() : null;
                }

                if ((WorkTicketItems?.Count > 0) && Mode == WorkOrderMode.Edit && TempMaterialRequiredList != null)
                {
                    // Item2 holds a bin name and Item3 a material name. Each one, when present,
                    // means a warning must be shown for the user's selected location.
                    string? binName = TempMaterialRequiredList.Item2, materialName = TempMaterialRequiredList.Item3;

                    // Both names present gives one combined message, and either name alone gives
                    // its own message. Every warning also shows the save button so the user is
                    // pushed to save the adjusted ticket.
                    if (!string.IsNullOrEmpty(binName) && !string.IsNullOrEmpty(materialName))
                    {
                        string materialMessage = string.Format(AppResources.NoMaterialItemAssociated, TempMaterialRequiredList.Item3, ConfigurationService.UserInfo.SelectedLocation.Name);
                        var message = string.Concat(
                            materialMessage, "\n \n",
                            string.Format(AppResources.NotAssignedBinFromService, ConfigurationService?.UserInfo?.SelectedLocation?.Name, TempMaterialRequiredList.Item2));
                        await DialogService?.ShowAlertAsync(message, "", AppResources.OkButtonTitle); ;
                        IsSaveVisible = true;
                    }
                    else if (!string.IsNullOrEmpty(binName))
                    {
                        await DialogService?.ShowAlertAsync(String.Format(AppResources.NotAssignedBinFromService, ConfigurationService?.UserInfo?.SelectedLocation?.Name, TempMaterialRequiredList.Item2), "", AppResources.OkButtonTitle); ;
                        IsSaveVisible = true;
                    }
                    else if (!string.IsNullOrEmpty(materialName))
                    {
                        string message = string.Format(AppResources.NoMaterialItemAssociated, TempMaterialRequiredList.Item3, ConfigurationService.UserInfo.SelectedLocation.Name);
                        await DialogService?.ShowAlertAsync(message, "", AppResources.OkButtonTitle); ;
                        IsSaveVisible = true;
                    }
                }

                List<WorkOrderAttachmentLite> workOrderAttachment = await DataManager.Instance.WorkTicketService.GetWorkTicketAttachmentsByTicketID(TicketID);
                // Deleted attachments are ignored. Pending offline attachments for this ticket
                // also count towards IsAttachmentExist.
                workOrderAttachment = workOrderAttachment.FindAll(x => x.IsDeleted == false);

                var offlineAttachment = await DataManager.Instance.OfflineAttachmentsService.GetAllWithChildren(x => x.WorkTicketID == TicketID && !x.IsDeleted);
                IsAttachmentExist = workOrderAttachment?.Count > 0 || offlineAttachment?.Count > 0 ? true : false;
                workOrderAttachment = null;

            }
            // Reopens all tap guards, including after Save calls Initialize again.
            saveTaps = backTaps = totalPageTaps = imageTaps = priceBookSelectorTaps = navigateDetailTaps = 0;
            IsBusy = false;
        }

        public override async Task SaveDataBeforeNavigation(object navigationData)
        {
            // Clears saveTaps first so that a guard left set cannot block this save. The result of
            // Save is not used here.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            MessagingCenter.Send(this, "MenuOption", true);
            saveTaps = 0;
            if (IsEditable)
            {
                await Save();
            }
        }

        public async Task BackToHomePressed()
        {
            LoggerService.ACTrackEvent(WORK_ORDER_DETAILS, "Back");
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // A second back tap while one is still running is ignored.
            if (backTaps == 0)
                backTaps++;
            else
                return;

            // View mode and pages with no unsaved changes pop straight to the dashboard. Otherwise
            // BackToHomePage saves first.
            if (Mode == WorkOrderMode.View)
            {
                await NavigationService.NavigateToPopAsync<DashboardViewModel>();
            }
            else if (!IsSaveVisible)
            {
                await NavigationService.NavigateToPopAsync<DashboardViewModel>();
            }
            else
            {
                await BackToHomePage();
            }

            backTaps = 0;
        }

        private async Task BackToHomePage()
        {
            bool result = true;
            if (IsEditable)
            {
                // Save returns false only when the total reaches the maximum. A negative total
                // shows its alert and still returns true, so the page pops.
                result = await Save();
            }
            if (result)
                await NavigationService.NavigateToPopAsync<DashboardViewModel>();
        }

        private async Task NavigateToPriceSelector()
        {
            if (priceBookSelectorTaps == 0)
                priceBookSelectorTaps++;
            else
                return;
            LoggerService.ACTrackEvent(WORK_ORDER_DETAILS, "Open Pricebook Selector");
            // Passes this view model together with the job site so the selector can send its
            // messages back to this page.
            await NavigationService.NavigateToAsync<PriceBookSubCategorySelectorViewModel>(Tuple.Create(this, WorkOrderData.JobSite), false);

            priceBookSelectorTaps = 0;
        }

        private async Task NavigateToItemDetail(WorkTicketItem? item)
        {
            // IsBusy is set before the guard check, so the busy indicator stays on until the first
            // navigation finishes even if a second tap is rejected.
            IsBusy = true;
            if (navigateDetailTaps == 0)
                navigateDetailTaps++;
            else
                return;
            LoggerService.ACTrackEvent(WORK_ORDER_DETAILS, "Open Item Details");

            /* Getting Ticket Item */
            TicketItem itemModel = await DataManager.Instance.TicketItemService.Get(x => x.ID == item.ID && x.TicketID == item.TicketID);

            /* Getting code type systems associated with work status and status */
            if (itemModel != null)
            {
                // Loads the code type rows for both the stored work status and the stored status
                // in one query.
                List<CodeTypeSystem> codeTypeSystems = await DataManager.Instance.CodeTypeSystemService.GetAllWithChildren(x => x.ID == itemModel.WorkStatusID || x.ID == itemModel.StatusID);

                if (codeTypeSystems != null && codeTypeSystems.Count() > 0)
                {
                    /* Mapping working status to work ticket item as WorkStatusName */
                    var workStatusItem = codeTypeSystems.FirstOrDefault(x => x.ID == item.WorkStatusID);
                    if (workStatusItem != null)
                    {
                        item.WorkStatusID = workStatusItem.ID;
                        item.WorkStatusName = workStatusItem.Name;
                        item.WorkStatusCode = workStatusItem.Code;
                    }

                    /* Mapping status to work ticket item as StatusName */
                    var statusItem = codeTypeSystems.FirstOrDefault(x => x.ID == itemModel.StatusID);
                    if (statusItem != null)
                    {
                        item.StatusID = statusItem.ID;
                        item.StatusName = statusItem.Name;
                        item.StatusCode = statusItem.Code;
                    }
                }
            }

            // Linked equipment is loaded only when the item has none yet. All link rows are read
            // and then filtered by this item's ID.
            if (item.EquipmentPriceBookItemLites.Count <= 0)
            {
                List<EvleLio.Entity.FS.ItemLinkedEquipment> adTicketItem = await DataManager.Instance.ItemLinkedEquipmentService.Get();
                item.EquipmentPriceBookItemLites = adTicketItem.Where(x => x.WorkticketPriceBookItemID == item.ID)
                    .Select(x => new Models.Ticket.ItemLinkedEquipment
                    {
                        ID = x.ID,
                        JobSiteEquipmentID = x.JobSiteEquipmentID,
                        WorkticketPriceBookItemID = x.WorkticketPriceBookItemID,
                    }).ToList();
            }

            WorkTicketItem wItem = Utility.GetWorkTicket(item);
            // Each detail page gets a tuple with its own order of values, so the receiving view
            // model must unpack that same order. A new Guid stands in for the job site ID when
            // there is no job site.
            switch (item.ItemType)
            {
                case (int)ConstantVariables.PriceBookItemType.ServiceItem:
                    ServiceItemViewModel.IsNavigateInitial = true;
                    await NavigationService.NavigateToAsync<ServiceItemViewModel>(Tuple.Create(true, wItem, Mode, MaterialRequiredList, WorkTicketItems, WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(), WorkOrderData.WorkOrderType), false);
                    break;
                case (int)ConstantVariables.PriceBookItemType.LaborItem:
                    await NavigationService.NavigateToAsync<LabourItemViewModel>(Tuple.Create(ConstantVariables.WorkOrderItemDetail.WorkOrderDetail, Mode, MaterialRequiredList, wItem, WorkTicketItems, WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(), WorkOrderData.WorkOrderType), false);
                    break;
                case (int)ConstantVariables.PriceBookItemType.MaterialItem:
                    await NavigationService.NavigateToAsync<MaterialItemViewModel>(Tuple.Create(true, wItem, Mode, MaterialRequiredList, WorkTicketItems, WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(), WorkOrderData.WorkOrderType), false);
                    break;
                case (int)ConstantVariables.PriceBookItemType.ServiceAgreementItem:
                    await NavigationService.NavigateToAsync<ServiceAgreementItemViewModel>(Tuple.Create(ConstantVariables.WorkOrderItemDetail.WorkOrderDetail, Mode, MaterialRequiredList, wItem, WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(), IsPriceOverride), false);
                    break;
            }
            navigateDetailTaps = 0;
            IsBusy = false;
        }

        private void OpenNotePopup(WorkTicketItem item)
        {
            // Shows the item's note in a read-only popup.
            NoteText = item.Note;
            NotePopup = true;
        }

        private async void NewWorkOrderItem(WorkTicketItem arg)
        {
            if (arg != null)
            {
                // The item is tied to this ticket and appended only when no entry with the same ID
                // exists. ToggleSaveButton still runs for a duplicate.
                arg.TicketID = TicketID;
                if (WorkTicketItems?.FirstOrDefault(x => x.ID == arg.ID) == null)
                {
                    WorkTicketItems.Add(arg);
                    SetPriceOverrideTextVisiblity();
                }
                ItemsCount = WorkTicketItems?.Count ?? 0;
                ToggleSaveButton();
            }
        }

        private void AddMaterialItemAssociateToList(MaterialsRequired arg)
        {
            if (arg != null)
            {
                arg.TicketID = TicketID;
                // Materials are added once per ID, and the list is created if it does not exist
                // yet.
                if (MaterialRequiredList?.FirstOrDefault(x => x.ID == arg.ID) == null)
                {
                    if (MaterialRequiredList == null)
                    {
                        MaterialRequiredList = new ObservableCollection<MaterialsRequired>();
                    }
                    MaterialRequiredList.Add(arg);
                }
            }
        }

        private async Task ModifyWorkOrderItem(WorkTicketItem? arg)
        {
            if (arg != null)
            {
                WorkTicketItem item = WorkTicketItems.FirstOrDefault(x => x.ID == arg.ID);
                if (item != null)
                {
                    // Compares the two sets of linked equipment IDs, with a null ID counted as
                    // Guid.Empty. The result is null when the stored item has no equipment list,
                    // and then equipment changes do not mark the page as changed.
                    var isItemLinkedWithEquipment = item.EquipmentPriceBookItemLites?.Select(x => x.JobSiteEquipmentID ?? Guid.Empty).ToList().EquivalentTo(arg.EquipmentPriceBookItemLites?.Select(x => x.JobSiteEquipmentID ?? Guid.Empty).ToList() ?? new List<Guid>());
                    // The page is marked as changed only when a field actually differs. A
                    // description change counts only when the new description is not null.
                    if ((arg.Description != null && !arg.Description.Equals(item.Description)) ||
                    arg.Price != item.Price ||
                    arg.ActualSellingPrice != item.ActualSellingPrice ||
                    arg.Quantity != item.Quantity ||
                    arg.Note != item.Note ||
                    (!string.IsNullOrEmpty(arg.WorkStatusName) && arg.WorkStatusName != item.WorkStatusName) || (isItemLinkedWithEquipment is bool && isItemLinkedWithEquipment == false))
                    {
                        ToggleSaveButton();
                    }
                    item.Description = arg.Description;
                    item.Price = arg.Price;
                    // The selling price is recalculated from the incoming item instead of being
                    // copied from it.
                    item.ActualSellingPrice = arg.CalculateSellingPrice();
                    item.IsPriceChanged = arg.IsPriceChanged;
                    item.Quantity = arg.Quantity;
                    item.Note = arg.Note;
                    item.EquipmentPriceBookItemLites = arg.EquipmentPriceBookItemLites;


                    // Rewrites the item's equipment links in the local database: all existing rows
                    // for the item are deleted, then the current list is inserted.
                    List<EvleLio.Entity.FS.ItemLinkedEquipment> itemLinkedEquip = await DataManager.Instance.ItemLinkedEquipmentService.Get();

                    if (itemLinkedEquip != null)
                    {
                        var workTicketPriceBook = itemLinkedEquip.Where(x => x.WorkticketPriceBookItemID == item.ID);

                        await DataManager.Instance.ItemLinkedEquipmentService.DeleteAllWithChildren(workTicketPriceBook);
                        if (item.EquipmentPriceBookItemLites != null && item.EquipmentPriceBookItemLites.Any())
                        {
                            var assetTicketItem = item.EquipmentPriceBookItemLites.Select(x => new EvleLio.Entity.FS.ItemLinkedEquipment()
                            {
                                ID = x.ID,
                                JobSiteEquipmentID = x.JobSiteEquipmentID,
                                WorkticketPriceBookItemID = x.WorkticketPriceBookItemID
                            }).ToList();
                            await DataManager.Instance.ItemLinkedEquipmentService.InsertAll(assetTicketItem);
                        }

                    }


                    if (!string.IsNullOrEmpty(arg.WorkStatusName))
                    {
                        // Both the code and the name are set from GetStatus of the incoming name,
                        // and the work status ID is then looked up by that code.
                        item.WorkStatusCode = ConstantVariables.GetStatus(arg.WorkStatusName);
                        item.WorkStatusName = ConstantVariables.GetStatus(arg.WorkStatusName);
                        item.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(item.WorkStatusCode);
                    }
                    if (arg.ItemType == (int)ConstantVariables.PriceBookItemType.ServiceAgreementItem)
                    {
                        // Editing a service agreement item recomputes the price-override state
                        // from that item's flag.
                        SetPriceOverrideID(arg.ID);
                    }
                }
            }
        }

        public void ToggleSaveButton()
        {
            // The first change switches the page from Edit to Save mode and makes the fields
            // editable. Later calls only keep the save button visible.
            if (OperationText == "Edit")
            {
                IsSaveVisible = true;
                Editable = true;
                OperationText = "Save";
            }
            IsSaveVisible = true;
        }

        private async Task DeleteItemWhenApplyPriceOverride(WorkTicketItem item)
        {
            // On confirmation the price override is cleared first, so the prices are recalculated
            // without the agreement, and then the item is removed.
            if (await DialogService.ShowOptionsAlertAsync(string.Format(AppResources.RemoveServiceItemStaticLabel, item.ItemNumber), "", AppResources.Yes, AppResources.No))
            {
                await RemovePriceOverride();
                await Delete(item);
            }
        }

        public async Task DeleteItem(WorkTicketItem? item)
        {
            LoggerService.ACTrackEvent(WORK_ORDER_DETAILS, "Open Delete Item Popup");
            ItemToDelete = item;
            // Items converted from an estimate need an extra confirmation, and No ends the flow.
            if (ItemToDelete.ConvertedFromEstimateID is not null)
            {
                var message = AppResources.DeleteItemAfterConvertedFromEstimate;
                if (!await DialogService?.ShowOptionsAlertAsync(message, "", AppResources.Yes, AppResources.No))
                {
                    return;
                }
            }
            // A service agreement item that is the active override source goes through
            // DeleteItemWhenApplyPriceOverride. Any other service agreement item gets the
            // confirmation popup and skips the material and completed checks.
            if (item.ItemType == (int)ConstantVariables.PriceBookItemType.ServiceAgreementItem)
            {
                if (IsPriceOverride && item.IsUsedToOverridePrice)
                {
                    await DeleteItemWhenApplyPriceOverride(item);
                    return;
                }
                else
                {
                    ShowNotDeletePopup = false;
                    DeleteMessage = string.Format(AppResources.ConfirmItemDelete, ItemToDelete.ItemNumber);
                    DeleteTitle = AppResources.DeleteItemTitle;
                    CancelTitle = AppResources.CancelNavTitle;
                    ShowItemPopup = true;
                    ShowNotDeletePopup = false;
                    return;
                }
            }


            // Deletion is blocked when any material under this item has a nonzero Issue or a
            // positive IssuedQty. This lookup matches only the parent ID, not the line counter.
            MaterialsRequired? materialItem = MaterialRequiredList?.FirstOrDefault(x => x?.ParentPriceBookItemID == item?.ID && (Math.Abs(x.Issue) > 0 || x.IssuedQty > 0));
            if (materialItem != null)
            {
                ShowNotDeletePopup = true;
                DeleteMessage = string.Format(AppResources.CannotDeleteItemMessage, ItemToDelete?.ItemNumber);
                DeleteTitle = AppResources.CannotDeleteTitle;
                CancelTitle = AppResources.OkButtonTitle;
                ShowItemPopup = true;
                ShowNotDeletePopup = materialItem != null;
                return;
            }
            else if (string.Equals(item?.WorkStatusCode?.ToLower(), "completed"))
            {
                if (await DialogService.ShowOptionsAlertAsync(AppResources.DeleteCompletedItemWarning,
                AppResources.Warning, AppResources.Yes, AppResources.No))
                {
                    IsBusy = true;
                    await Task.Delay(100);
                    await Delete(ItemToDelete);
                    IsBusy = false;
                }
                return;
            }

            // Default case: the confirmation popup, whose delete button runs DeleteCommand.
            ShowNotDeletePopup = false;
            DeleteMessage = string.Format(AppResources.ConfirmItemDelete, ItemToDelete.ItemNumber);
            DeleteTitle = AppResources.DeleteItemTitle;
            CancelTitle = AppResources.CancelNavTitle;
            ShowItemPopup = true;
            ShowNotDeletePopup = false;
        }

        public async Task Delete(WorkTicketItem item)
        {
            LoggerService.ACTrackEvent(WORK_ORDER_DETAILS, "Delete");
            // On iOS the removal is posted to the main thread from a background task. The awaited
            // task can therefore finish before the removal itself has run.
            if (Device.RuntimePlatform == Device.iOS)
            {
                await Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DeleteWorkOrderItem(item);
                    });
                });
            }
            else
            {
                DeleteWorkOrderItem(item);
            }
        }

        public void DeleteWorkOrderItem(WorkTicketItem item)
        {
            if (WorkTicketItems?.Count > 0)
            {
                // The item is matched by ID, so the argument can be a copy sent from a detail
                // page.
                WorkTicketItem? ticketItem = WorkTicketItems?.FirstOrDefault(x => x.ID == item.ID);

                if (ticketItem != null)
                {
                    WorkTicketItems?.Remove(ticketItem);
                    ItemsCount = WorkTicketItems?.Count ?? 0;
                    int lineCounter = 0;
                    // Renumbers the remaining lines consecutively from 1. For example, removing
                    // the second of three lines changes the third line's counter from 3 to 2.
                    WorkTicketItems?.ForEach(obj => obj.LineCounter = ++lineCounter);
                    IsSaveVisible = true;
                    SetPriceOverrideTextVisiblity();
                }
            }

            if (MaterialRequiredList?.Count > 0)
            {
                // Materials are removed by the parent ID and the deleted item's LineCounter. This
                // has to happen before the re-pointing below rewrites the remaining
                // ParentLineCounter values.
                List<MaterialsRequired>? materialList = MaterialRequiredList?.Where(x => x?.ParentPriceBookItemID == item?.ID && item?.LineCounter == Convert.ToInt32(x?.ParentLineCounter)).ToList();

                for (int i = 0; i < materialList?.Count; i++)
                {
                    MaterialRequiredList?.Remove(materialList[i]);
                }
            }

            if (MaterialRequiredList?.Count > 0)
            {
                // Points each remaining material at its parent's new line counter. A material
                // whose parent is no longer listed gets an empty string.
                MaterialRequiredList?.ForEach(x => x.ParentLineCounter = Convert.ToString(WorkTicketItems?.FirstOrDefault(y => y.ID == x.ParentPriceBookItemID)?.LineCounter));
            }
        }

        public async Task<bool> Save()
        {
            bool shouldNavigate = true;
            // A repeated save while one is in progress returns true at once.
            if (saveTaps == 0)
                saveTaps++;
            else
                return shouldNavigate;

            // With no unsaved changes there is nothing to write, and navigation may go on.
            if (!IsSaveVisible)
            {
                saveTaps = 0;
                IsBusy = false;
                return shouldNavigate;
            }

            IsBusy = true;
            // Payment and PaidDetails are created when missing so that the totals calculations
            // have objects to fill.
            if (WorkOrderData.Payment == null)
            {
                WorkOrderData.Payment = new Payment();
            }
            if (WorkOrderData.Payment.PaidDetails == null)
            {
                WorkOrderData.Payment.PaidDetails = new ObservableCollection<PaidDetail>();
            }
            WorkOrderData.Issue = IssuesFound;
            await ticketService.GetSubTotalFromDB(WorkOrderData.Payment, WorkOrderData.Discount, WorkTicketItems!.ToList());
            ticketService.PerformedCalculations(WorkOrderData.Payment, WorkOrderData.Discount, WorkTicketItems!.ToList());

            // Total = sum of item TotalPrice + TaxedAmount − TotalDiscount. For example, 100 + 8 −
            // 10 = 98.
            decimal amount = Convert.ToDecimal((WorkTicketItems!.Sum(x => x.TotalPrice) + WorkOrderData?.Payment?.TaxedAmount) - WorkOrderData?.Payment?.TotalDiscount);

            // The ticket is saved only when 0 ≤ total < TotalMax. A negative total shows an alert
            // and returns true. A total at or above the maximum returns false and blocks
            // navigation.
            if (amount >= 0)
            {
                if (amount < ConstantVariables.TotalMax)
                {
                    // Status codes and IDs are refreshed before the database ticket is built from
                    // the items.
                    await UpdateStatusIds();

                    WorkTicket savedTicket = new WorkTicket();
                    var fileData = new List<FileData>();
                    // The stored attachments are converted to FileData so that the built ticket
                    // includes them.
                    var list = await DataManager.Instance.WorkTicketService.GetWorkTicketAttachmentsByTicketID(TicketID);
                    if (list?.Count > 0)
                    {
                        fileData = list.ToAutoMap<List<FileData>>();
                    }

                    if (MaterialRequiredList?.Count > 0)
                    {
                        savedTicket = await WorkTicketExtension.ToDBWorkTicket(WorkOrderData, WorkTicketItems?.ToList(), MaterialRequiredList?.ToList(), fileData);
                    }
                    else
                    {
                        // An empty list is created so ToDBWorkTicket always gets a material list,
                        // even when none exists.
                        MaterialRequiredList = new ObservableCollection<MaterialsRequired>();
                        savedTicket = await WorkTicketExtension.ToDBWorkTicket(WorkOrderData, WorkTicketItems?.ToList(), MaterialRequiredList?.ToList(), fileData);
                    }

                    if (IsInternetAvailable)
                    {
                        var tupleSavedTicket = await workTicketService.PutSubWorkTicketAsync(savedTicket, ConstantVariables.OperationType.Save, WorkOrderSubEntity.Default);
                        // When the second value of the result is true, the method returns at once.
                        // It then skips the local update, the toast and reinitializing, and only
                        // clears the guard and busy flag. Otherwise the ticket returned by the
                        // service replaces the one that was built.
                        if (tupleSavedTicket.Item2)
                        {
                            saveTaps = 0;
                            IsBusy = false;
                            return shouldNavigate;
                        }
                        savedTicket = tupleSavedTicket.Item1;
                    }
                    else
                    {
                        // Offline, the save is queued as a transaction for the ticket ID, and the
                        // locally built ticket is kept.
                        await workTicketService.SaveOfflineTransactions(savedTicket.ID, ConstantVariables.OperationType.Save, WorkOrderSubEntity.Default);
                    }
                    if (savedTicket != null)
                    {
                        WorkTicket = savedTicket;
                        try
                        {
                            // The ticket is written locally for both the Default and Master
                            // sub-entities. Any exception sets savedTicket to null, which leads to
                            // the failure alert below.
                            await DataManager.Instance.WorkTicketService.UpdateWorkTicketByEntity(savedTicket, WorkOrderSubEntity.Default);
                            await DataManager.Instance.WorkTicketService.UpdateWorkTicketByEntity(savedTicket, WorkOrderSubEntity.Master);
                        }
                        catch (Exception ex)
                        {
                            savedTicket = null;
                            LoggerService.Info("WORK ORDER:SaveClicked:Local Database >> " + ex.Message);
                            LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "WorkOrderDetailsViewModel >> Save" } });
                        }
                    }

                    if (savedTicket != null)
                    {
                        DialogService.ShowToast(AppResources.SaveSuccessAlert, ConstantVariables.ToastDuration);
                        IsSaveVisible = false;
                        Editable = false;
                        OperationText = "Edit";
                        // After a successful save the page returns to Edit-label, read-only state
                        // and reloads from ConfigurationService.WorkOrder, which also reopens the
                        // tap guards.
                        await this.Initialize(ConfigurationService.WorkOrder);
                    }
                    else
                    {
                        await DialogService.ShowAlertAsync(string.Format(AppResources.SaveFailAlert, WorkTicket.TicketNumber), AppResources.SuccessTitle, AppResources.OkButtonTitle);
                    }
                }
                else
                {
                    shouldNavigate = false;
                    await DialogService?.ShowAlertAsync(AppResources.TotalMaxAmount, "", AppResources.OkButtonTitle);
                }
            }
            else
            {
                await DialogService?.ShowAlertAsync(AppResources.SaveNegativeAmount, "", AppResources.OkButtonTitle);
            }

            // Every path that reaches here clears the guard and the busy flag.
            saveTaps = 0;
            IsBusy = false;
            return shouldNavigate;
        }

        private async Task UpdateStatusIds()
        {
            if (WorkTicketItems?.Count > 0)
            {
                // Loops over a copy of the list because the awaits inside it give other code a
                // chance to change WorkTicketItems.
                foreach (var obj in WorkTicketItems!.ToList())
                    {
                        // Items with a work status name get a normalized code and the matching
                        // work status ID. Every item gets its status ID refreshed.
                        if (!string.IsNullOrEmpty(obj.WorkStatusName))
                        {
                            obj.WorkStatusCode = ConstantVariables.GetStatus(obj.WorkStatusName);
                            obj.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(obj.WorkStatusCode);
                        }


                        obj.StatusID = await DataManager.Instance.TicketItemService.GetStatusId();
                    }
            }
        }

        private async Task NavigateToImagesView()
        {
            if (imageTaps == 0)
                imageTaps++;
            else
                return;
            LoggerService.ACTrackEvent(WORK_ORDER_DETAILS, "Open Images");
            bool result = true;
            if (IsEditable)
            {
                // In edit mode the page is saved first, and the images page opens only if Save
                // returns true.
                result = await Save();
            }
            if (result)
            {
                List<WorkOrderAttachmentLite> dbAttachments = await DataManager.Instance.WorkTicketService.GetWorkTicketAttachmentsByTicketID(TicketID);
                dbAttachments = dbAttachments.FindAll(x => x.IsDeleted == false);
                var values = await DataManager.Instance.OfflineAttachmentsService.GetAllWithChildren(x => x.WorkTicketID == TicketID && !x.IsDeleted);
                // If any stored or offline attachment exists, the gallery opens. With none, only
                // Edit mode opens the add-images page, and View mode stays here.
                if (dbAttachments?.Count > 0 || values?.Count > 0)
                {
                    await NavigationService.NavigateToAsync<ImagesViewModel>(ConfigurationService?.WorkOrder, IsEditable);
                }
                else if (Mode == WorkOrderMode.Edit)
                {
                    await NavigationService.NavigateToAsync<AddImagesViewModel>(ConfigurationService?.WorkOrder, IsEditable);
                }
            }
            imageTaps = 0;
        }

        public async Task RemovePriceOverride()
        {
            // Only the first item flagged as the override source is cleared.
            var alreadyPriceOverrideModel = WorkTicketItems?.FirstOrDefault(x => x.IsUsedToOverridePrice);

            if (alreadyPriceOverrideModel != null)
            {
                setPriceOverrideBoolToWorkTicketItem(alreadyPriceOverrideModel.ID, false);

                var serviceAgreement = await GetServiceAgreementFromWorkTicketItemId(alreadyPriceOverrideModel.ID);

                // The agreement that was added for the override is removed from
                // ActiveServiceAgreements. It is matched by ServiceAgreementItemID.
                var agrement = serviceAgreement == null ? null : ActiveServiceAgreements?.FirstOrDefault(x => x.ServiceAgreementItemID == serviceAgreement.ServiceAgreementItemID);
                if (agrement != null)
                {
                    ActiveServiceAgreements?.Remove(agrement);
                }
                // Passing a null agreement recalculates the item prices without any override.
                await Utility.ApplyPriceOverride(WorkTicketItems?.ToList(), null);

                // The item's flag is now false, so IsPriceOverride becomes false and the page is
                // marked as changed.
                SetPriceOverrideID(alreadyPriceOverrideModel.ID);
            }
        }

        private void SetPriceOverrideID(Guid workTicketID)
        {
            // True only when the given ID belongs to a service agreement item that is still
            // flagged. Setting it through the property means a true value also queues
            // AddPriceOverrideAgreementToList.
            IsPriceOverride = WorkTicketItems?.Where(x => x.ID == workTicketID && x.ItemType == (int)ConstantVariables.PriceBookItemType.ServiceAgreementItem).Any(x => x.IsUsedToOverridePrice) ?? false;
            SetPriceOverrideTextVisiblity();
            IsSaveVisible = true;
        }

        private void SetPriceOverrideTextVisiblity()
        {
            // The override notice is shown whenever any item is flagged, whatever its type.
            IsPriceOverrideTextVisibility = WorkTicketItems?.Any(x => x.IsUsedToOverridePrice) ?? false;
        }
        #endregion

        /// <summary>
        /// In every valid option, edit mode saves first and the target page opens only when Save
        /// returns true. After the navigation RemoveLastFromBackStackAsync is called. Any other
        /// option number shows an alert.
        /// </summary>
        public async Task NavigateToSpecificView(int option)
        {
            bool result = true;
            switch (option)
            {
                //Customer Information
                case 1:
                    if (IsEditable)
                    {
                        result = await Save();
                    }
                    if (result)
                    {
                        await this.NavigationService.NavigateToAsync<CustomerInfoViewModel>(this.ConfigurationService?.WorkOrder, true);
                        await this.NavigationService.RemoveLastFromBackStackAsync();
                    }
                    break;
                //Materials Required
                case 3:
                    if (IsEditable)
                    {
                        result = await Save();
                    }
                    if (result)
                    {
                        await this.NavigationService.NavigateToAsync<MaterialsRequiredViewModel>(this.ConfigurationService?.WorkOrder, true);
                        await this.NavigationService.RemoveLastFromBackStackAsync();
                    }
                    break;
                //Finish and Pay
                case 5:
                    if (IsEditable)
                    {
                        result = await Save();
                    }
                    if (result)
                    {
                        await this.NavigationService.NavigateToAsync<FinishPayViewModel>(this.ConfigurationService?.WorkOrder, true);
                        await this.NavigationService.RemoveLastFromBackStackAsync();
                    }
                    break;
                default:

                    await this.DialogService?.ShowAlertAsync("Invalid Option", "", AppResources.Yes);
                    break;
            }
            // Runs for every option, even when the save blocked navigation. It hides the keyboard
            // and tells the menu container to close.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            MessagingCenter.Send(this, "HideMenuContainer", true);
        }
    }
}
