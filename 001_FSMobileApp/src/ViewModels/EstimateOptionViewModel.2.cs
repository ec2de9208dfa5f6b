using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Adhoc;
using FSMobileApp.Models.Customers.Jobsites;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Models.Ticket.PriceBook;
using FSMobileApp.Services.Adhoc;
using FSMobileApp.Services.Estimate;
using FSMobileApp.Services.ServiceAgreement;
using FSMobileApp.Services.Ticket;
using FSMobileApp.Services.Ticket.LocalWorkTicketItem;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using FSMobileApp.Views.Ticket.PriceBook;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.UserDepartment;
using EvleLio.Extensions;
using Xamarin.Forms;
using Telerik.XamarinForms.DataForm;
using FSMobileApp.Models;
using FSMobileApp.Views.Estimate;

namespace FSMobileApp.ViewModels
{
    /// <summary>
    /// View model for Estimate Option
    /// </summary>
    public partial class EstimateOptionViewModel : ViewModelBase
    {
        #region Command

        /// <summary>
        /// Popup Notes for selected estimate item
        /// </summary>
        private void ExternalNoteTapped()
        {
            // Clearing the text first means the popup never opens showing the previous popup's
            // text. A null Estimate leaves the text null.
            PopupLongText = "";
            ShowTextEditPopUp = true;
            PopupTitle = AppResources.MBEstimateExternalNote;
            PopupLongText = Estimate?.ExternalNote;
        }

        /// <summary>
        /// Popup Notes for selected estimate item
        /// </summary>
        private void DescriptionTapped()
        {
            // The text popup is shared with attachment descriptions, and this flag marks the edit
            // as the estimate's own description.
            IsAttachmentDescriptionEdit = false;
            PopupLongText = "";
            ShowTextEditPopUp = true;
            PopupTitle = AppResources.MBEstimateDescription;
            PopupLongText = Estimate?.Description;
        }

        /// <summary>
        /// Validation of esimate
        /// </summary>
        private bool ValidateEstimateRequest()
        {
            // This check never fails. It only copies the job site ID and object onto the estimate
            // when both the estimate and a job site ID exist; otherwise the estimate keeps its
            // own.
            if (Estimate != null && WorkOrderData?.JobSite?.ID is Guid jobsiteId)
            {
                Estimate.JobSiteID = jobsiteId;
                Estimate.JobSite = WorkOrderData.JobSite;
            }
            return true;
        }

        /// <summary>
        /// Validations to saving/updating estimate
        /// </summary>
        /// <returns>The work order request async.</returns>
        private async Task<bool> ValidationEstimateRequest()
        {
            if (Estimate != null)
            {
                // Only calendar dates are compared, so an expiry on the creation day fails even if
                // its time is later. The expiry must fall on the next day or after.
                if (Estimate.ExpirationDate.Date <= Estimate.CreatedDate.Date)
                {
                    await DialogService.ShowAlertAsync(AppResources.InvalidExpiryDate, "", AppResources.OkButtonTitle);
                    return false;
                }

                // The checks run in order and stop at the first failure, so only one alert is
                // shown. A null Estimate passes both checks.
                if (!IsValidDuration())
                {
                    await DialogService.ShowAlertAsync(AppResources.MBEstimateDurationError, "", AppResources.OkButtonTitle);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Method for checking dirty data
        /// </summary>
        /// <returns></returns>
        private bool IsEstimateDetailsTabDirty()
        {
            bool result = false;
            // The tab is dirty unless every compared field matches. A missing selection and a
            // missing estimate value compare equal, so with nothing loaded the tab is clean.
            if (SelectedPriority?.ID == SelectedEstimate?.PriorityID && SelectedDepartment?.ID == SelectedEstimate?.DepartmentID && SelectedEstimateServiceType?.ID == SelectedEstimate?.ServiceTypeID)
            {
                if (Estimate?.HourDuration == SelectedEstimate?.HourDuration && Estimate?.MinuteDuration == SelectedEstimate?.MinuteDuration)
                {
                    // string.Equals is ordinal and case-sensitive, and null differs from empty. A
                    // null note edited to an empty string therefore marks the tab dirty.
                    if (string.Equals(Estimate?.Description, SelectedEstimate?.Description) && string.Equals(Estimate?.InternalNote, SelectedEstimate?.InternalNote))
                    {
                        // ExpirationDate is compared here including its time of day, unlike the
                        // date-only expiry check in ValidationEstimateRequest.
                        if (string.Equals(Estimate?.ExternalNote, SelectedEstimate?.ExternalNote) && Estimate?.ExpirationDate == SelectedEstimate?.ExpirationDate)
                        {
                            return result;
                        }
                    }
                }
            }

            result = true;
            return result;
        }

        #endregion Command

        #region Methods

        /// <summary>
        /// Gets a value for confirmation dialog title
        /// </summary>
        /// <value>The title.</value>
        public string DeleteTitle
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

        /// <summary>
        /// Gets a value for Work order item to be deleted
        /// </summary>
        /// <value>The item.</value>
        public WorkTicketItem ItemToDelete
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

        /// <summary>
        /// Gets a value for flag for showing popup
        /// </summary>
        /// <value>The show item popup.</value>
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
        /// Gets a value for confirmation dialog cancel button title
        /// </summary>
        /// <value>The cancel.</value>
        public String CancelTitle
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
        /// Gets a value for confirmation dialog message
        /// </summary>
        /// <value>The instructions.</value>
        public String DeleteMessage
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

        /// <summary>
        /// Gets a value for Flag for showing Item delete error Popup
        /// </summary>
        /// <value>The show not delete popup.</value>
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
        /// Gets or sets a value for flag for price override 
        /// </summary>
        /// <value>The is price override.</value>
        public bool IsPriceOverride
        {
            get
            {
                return isPriceOverride;
            }
            set
            {
                isPriceOverride = value;
                // The agreement is added on every assignment of true, including repeats, and
                // before listeners are notified.
                if (value) {
                    AddPriceOverrideAgreementToList();
                }
                RaisePropertyChanged(() => IsPriceOverride);
            }
        }

        /// <summary>
        /// Gets or sets a value for ticket item list
        /// </summary>
        /// <value>The work ticket items.</value>
        public ObservableCollection<WorkTicketItem> WorkTicketItems
        {
            get
            {
                return ticketItems;
            }
            set
            {
                ticketItems = value;
                // The count follows only replacement of the whole collection. Adding to or
                // removing from the existing collection does not pass through here.
                ItemsCount = ticketItems?.Count() ?? 0;
                RaisePropertyChanged(() => WorkTicketItems);
            }
        }

        /// <summary>
        /// Gets or sets a value for item list count
        /// </summary>
        /// <value>The items count.</value>
        public int ItemsCount
        {
            get
            {
                return itemsCount;
            }
            set
            {
                itemsCount = value;
                // The list opens whenever it has items and collapses when it is empty.
                IsListExpanded = itemsCount > 0;
                RaisePropertyChanged(() => ItemsCount);
            }
        }

        /// <summary>
        /// Gets or sets a value for flag for list expanded
        /// </summary>
        /// <value>The is list expanded.</value>
        public bool IsListExpanded
        {
            get
            {
                return isListExpanded;
            }
            set
            {
                isListExpanded = value;
                RaisePropertyChanged(() => IsListExpanded);
            }
        }

        /// <summary>
        /// Gets or sets a value for flag for Price override text visibility
        /// </summary>
        /// <value>The is price override text visibility.</value>
        public bool IsPriceOverrideTextVisibility
        {
            get
            {
                return isPriceOverrideTextVisibility;
            }
            set
            {
                isPriceOverrideTextVisibility = value;
                RaisePropertyChanged(() => IsPriceOverrideTextVisibility);
            }
        }

        /// <summary>
        /// Gets or sets a value for WorkOrder item note content
        /// </summary>
        /// <value>The note text.</value>
        public string NoteText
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

        /// <summary>
        /// Gets or sets a value for note popup visibility flag
        /// </summary>
        /// <value> NotePopupVisibility property</value>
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

        /// <summary>
        /// Gets a value for tap on item view
        /// </summary>
        /// <value>The item detail command.</value>
        public ICommand ItemDetailCommand
        {
            get
            {
                return new Command<WorkTicketItem>(async (item) =>
                {
                    await NavigateToItemDetail(item);
                });
            }
        }

        /// <summary>
        /// Gets a value for add work item action
        /// </summary>
        /// <value>The pricebook selector command.</value>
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

        /// <summary>
        /// Gets a value for Open note popup
        /// </summary>
        /// <value>The open note command.</value>
        public ICommand OpenNoteCommand
        {
            get
            {
                return new Command<WorkTicketItem>((item) =>
                {
                    OpenNotePopup(item);
                });
            }
        }

        /// <summary>
        /// Gets a value for Close note popup
        /// </summary>
        /// <value>The close note command.</value>
        public ICommand CloseNoteCommand
        {
            get
            {
                return new Command(() =>
                {
                    CloseNotePopup();
                });
            }
        }

        /// <summary>
        /// Gets a value for delete item
        /// </summary>
        /// <value>The delete item command.</value>
        public ICommand DeleteItemCommand
        {
            get
            {
                return new Command<WorkTicketItem>(async (item) =>
                {
                    await DeleteItem(item);
                });
            }
        }

        /// <summary>
        /// Gets a value for Delete action on Delete popup
        /// </summary>
        /// <value>The delete.</value>
        public ICommand DeleteCommand
        {
            get
            {
                return new Command<WorkTicketItem>(async Item =>
                {
                    // The popup is hidden first, and the short delay lets the busy state show
                    // before the delete runs.
                    ShowItemPopup = false;
                    IsBusy = true;
                    await Task.Delay(100);
                    await Delete(Item);
                    IsBusy = false;
                });
            }
        }

        /// <summary>
        /// Gets a value for cancel action on Delete popup
        /// </summary>
        /// <value>The cancel.</value>
        public ICommand CancelCommand
        {
            get
            {
                return new Command(() =>
                {
                    ShowItemPopup = false;
                });
            }
        }

        /// <summary>
        /// Method for fetch active ServiceAgreement list
        /// </summary>
        /// <returns>The task.</returns>
        public async Task GetActiveServiceAgreements(IServiceAgreementService serviceAgreementService)
        {
            var serviceAgreements = await serviceAgreementService?.GetActiveServiceAgreements(WorkOrderData?.JobSite?.ID);
            ActiveServiceAgreements = serviceAgreements;
            // A null result becomes an empty list, so callers can always enumerate
            // ActiveServiceAgreements.
            ActiveServiceAgreements = ActiveServiceAgreements != null ? ActiveServiceAgreements : new List<ServiceAgreement>();
        }

        /// <summary>
        /// Subscribe message center
        /// </summary>
        public void SubscribeMessageCenterForItems()
        {
            //Unsubscribe
            MessagingCenter.Unsubscribe<PriceBookSubCategorySelectorViewModel, WorkTicketItem>(this, "PriceBookItemAdd");
            //Subscribe
            MessagingCenter.Subscribe<PriceBookSubCategorySelectorViewModel, WorkTicketItem>(this, "PriceBookItemAdd", (sender, arg) =>
            {
                NewWorkOrderItem(arg);
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<LabourItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail");
            //Subscribe
            MessagingCenter.Subscribe<LabourItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail", async (sender, arg) =>
            {
                await ModifyWorkOrderItem(arg);
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<ServiceItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail");
            //Subscribe
            MessagingCenter.Subscribe<ServiceItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail", async (sender, arg) =>
            {
                await ModifyWorkOrderItem(arg);
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<MaterialItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail");
            //Subscribe 
            MessagingCenter.Subscribe<MaterialItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail", async (sender, arg) =>
            {
                await ModifyWorkOrderItem(arg);
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<ServiceItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem");
            //Subscribe 
            MessagingCenter.Subscribe<ServiceItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem", async (sender, arg) =>
            {
                // MessagingCenter matches on the sender type as well as the message name, so each
                // sender needs its own subscription. Each is removed before being added again, so
                // repeated calls keep one handler per sender and message.
                IsBusy = true;
                await Task.Delay(100);
                await Delete(arg);
                IsBusy = false;
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<MaterialItemViewModel, WorkTicketItem>(this, "DeleteMaterialWorkTicketItem");
            //Subscribe 
            MessagingCenter.Subscribe<MaterialItemViewModel, WorkTicketItem>(this, "DeleteMaterialWorkTicketItem", async (sender, arg) =>
            {
                IsBusy = true;
                await Task.Delay(100);
                await Delete(arg);
                IsBusy = false;
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<LabourItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem");
            //Subscribe 
            MessagingCenter.Subscribe<LabourItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem", async (sender, arg) =>
            {
                IsBusy = true;
                await Task.Delay(100);
                await Delete(arg);
                IsBusy = false;
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem");
            //Subscribe 
            MessagingCenter.Subscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem", async (sender, arg) =>
            {
                IsBusy = true;
                await Task.Delay(100);
                await Delete(arg);
                IsBusy = false;
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<ServiceItemDetailView, WorkTicketItem>(this, "UpdateRequiredQty");
            //Subscribe
            MessagingCenter.Subscribe<ServiceItemDetailView, WorkTicketItem>(this, "UpdateRequiredQty", (sender, arg) =>
            {
                // Both detail views route here, and the item's type decides how the materials
                // change.
                UpdateRequiredQtyOfMaterials(arg);
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<MaterialItemDetailsView, WorkTicketItem>(this, "UpdateRequiredQty");
            //Subscribe
            MessagingCenter.Subscribe<MaterialItemDetailsView, WorkTicketItem>(this, "UpdateRequiredQty", (sender, arg) =>
            {
                UpdateRequiredQtyOfMaterials(arg);
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail");
            //Subscribe
            MessagingCenter.Subscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail", async (sender, arg) =>
            {
                await ModifyWorkOrderItem(arg);
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "ServiceAgreementItemQuickAdd");
            //Subscribe
            MessagingCenter.Subscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "ServiceAgreementItemQuickAdd", (sender, arg) =>
            {
                // Null items from quick add are ignored.
                if (arg != null)
                {
                    NewWorkOrderItem(arg);
                }
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<PriceBookSubCategorySelectorViewModel, int>(this, "UpdateItemCountTicketItems");
            //Subscribe
            MessagingCenter.Subscribe<PriceBookSubCategorySelectorViewModel, int>(this, "UpdateItemCountTicketItems", (sender, arg) =>
            {
                // The count comes from the sender and overrides the count taken from
                // WorkTicketItems. A positive value also expands the list.
                ItemsCount = arg;
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<PriceBookSubCategorySelectorViewModel, MaterialsRequired>(this, "MaterialItemAdd");
            //Subscribe
            MessagingCenter.Subscribe<PriceBookSubCategorySelectorViewModel, MaterialsRequired>(this, "MaterialItemAdd", (sender, arg) =>
            {
                AddMaterialItemAssociateToList(arg);
            });
        }

        /// <summary>
        /// Method for get items
        /// </summary>
        /// <returns>The option items.</returns>
        private async Task GetOptionItems(int optionNo)
        {
            if (SelectedEstimateOption != null)
            {
                var itemResults = await estimateService.GetEstimateOptionItems(SelectedEstimateOption.ID);
                // Items are shown in LineCounter order. A null service result leaves
                // WorkTicketItems null, so ItemsCount is 0, the loop is skipped and
                // IsPriceOverride ends up false.
                WorkTicketItems = itemResults?.ToAutoMap<List<WorkTicketItem>>().OrderBy(x => x.LineCounter).ToObservableCollection();
                for (int i = 0; i < WorkTicketItems?.Count; i++)
                {
                    var item = WorkTicketItems[i];
                    // Items are processed one at a time, and each selling price is recalculated
                    // only after that item's attachments have loaded.
                    await LoadPricebookItemsAttachments(item, false);
                    item.ActualSellingPrice = item.CalculateSellingPrice();
                }

                // A single item flagged for price override turns the override on. Through the
                // setter, this also adds the price override agreement to the list.
                IsPriceOverride = WorkTicketItems?.Any(x => x.IsUsedToOverridePrice) ?? false;
                SetPriceOverrideTextVisiblity();
            }
        }

        /// <summary>
        /// Method for get items
        /// </summary>
        /// <returns>The option items.</returns>
        private async Task GetOptionMaterialItems()
        {
            if (SelectedEstimateOption != null)
            {
                var itemResults = await estimateService.GetEstimateOptionMaterialItems(SelectedEstimateOption.ID);
                // Materials are kept in LineCounter order. A null service result leaves
                // MaterialRequiredList null, which UpdateRequiredQtyOfMaterials treats as having
                // no materials.
                MaterialRequiredList = itemResults?.ToAutoMap<List<MaterialsRequired>>().OrderBy(x => x.LineCounter).ToObservableCollection();
            }
        }

        /// <summary>
        /// Creates the estimate option.
        /// </summary>
        private void CreateEstimateOption(int optionNo)
        {
            // The option gets a fresh ID and is named from optionNo, so 2 gives "Option 2".
            EstimateOption estimateOption = new EstimateOption()
            {
                ID = Guid.NewGuid(),
                EstimateID = Estimate?.ID ?? Guid.Empty,
                Name = "Option " + optionNo,
                Description = "abcd",
                CreatedDate = DateTime.Now,
                ModifyDate = DateTime.Now
            };
            // This replaces any existing options, so the estimate ends up with exactly this one
            // option.
            Estimate.Options = new List<EstimateOption>();
            Estimate?.Options?.Add(estimateOption);
        }

        /// <summary>
        /// Updates the required qty of materials.
        /// </summary>
        /// <param name="arg">Argument.</param>
        private void UpdateRequiredQtyOfMaterials(WorkTicketItem arg)
        {
            var maxDynamicSizeValue = 9999;

            // Service items and a null argument never change material quantities.
            if (arg != null && arg.ItemType != (int)WorkTicketItemType.WorkTicketServiceItem)
            {
                if (MaterialRequiredList?.Count > 0)
                {
                    // Materials belong to an item only when their parent price book ID matches the
                    // item's ID and their parent line counter matches its line counter, so two
                    // lines sharing the same ID keep separate materials. A null ParentLineCounter
                    // converts to 0.
                    var requiredParts = MaterialRequiredList?.Where(x => x?.ParentPriceBookItemID == arg?.ID && arg?.LineCounter == Convert.ToInt32(x?.ParentLineCounter))?.ToList();

                    for (int j = 0; j < requiredParts?.Count; j++)
                    {
                        if (arg.ItemType == (int)WorkTicketItemType.WorkTicketMaterialItem)
                        { 
                            // A zero InitialRequired leaves Required as it was rather than forcing
                            // it to 0.
                            if(requiredParts[j]?.InitialRequired != 0)
                            {
                                // Required is the per-unit InitialRequired times the item
                                // quantity, capped at maxDynamicSizeValue. InitialRequired 3 with
                                // quantity 4 gives 12, while InitialRequired 2500 with quantity 5
                                // gives 12500 and is stored as 9999.
                                requiredParts[j].Required = Convert.ToDecimal((requiredParts[j]?.InitialRequired * arg.Quantity) > maxDynamicSizeValue ? maxDynamicSizeValue : requiredParts[j]?.InitialRequired * arg.Quantity);
                            }
                        }
                        else if (arg.ItemType == (int)WorkTicketItemType.WorkTicketLabourItem)
                        {
                            // Labour items copy their quantity straight into Required, with no
                            // per-unit scaling and no cap.
                            requiredParts[j].Required = Convert.ToDecimal(arg.Quantity);
                        }
                    }
                }
            }
        }

        #endregion Methods
    }
}
