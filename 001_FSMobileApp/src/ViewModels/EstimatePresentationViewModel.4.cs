using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Messages;
using FSMobileApp.Models.BusinessCenter;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.Material;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Processors;
using EvleLio.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Services.ServiceAgreement;
using Xamarin.Forms;

namespace FSMobileApp.ViewModels
{
    public partial class EstimatePresentationViewModel : ViewModelBase
    {
        #region Navigate To Labour Items

        /// <summary>
        /// Opens the detail screen that matches the line's item type. navigateDetailTaps acts as a
        /// tap guard: a second call while one is still running returns at once, and the counter
        /// goes back to zero only after the navigation awaits finish.
        /// </summary>
        private async Task NavigateToItemDetail(WorkTicketItem item)
        {
            IsBusy = true;
            if (navigateDetailTaps == 0)
            {
                navigateDetailTaps++;
            }
            else
            {
                return;
            }

            LoggerService.ACTrackEvent(EstimatePresentation_View, "Open Item Detail");
            // With a null list, `?.Count` gives null and `null <= 0` is false. So linked equipment
            // is loaded only when the list exists and is empty, never when it is null.
            if (item.EquipmentPriceBookItemLites?.Count <= 0)
            {
                var equipments = await DataManager.Instance.EstimateItemLinkedEquipments.Get();
                // Equipment links belong to this line when their EstimatePriceBookItemID equals
                // the line's ID. Each one is reshaped into an ItemLinkedEquipment that keeps that
                // ID as WorkticketPriceBookItemID.
                item.EquipmentPriceBookItemLites = equipments.Where(x => x.EstimatePriceBookItemID == item.ID).Select(x => new ItemLinkedEquipment
                {
                    ID = x.ID,
                    JobSiteEquipmentID = x.JobSiteEquipmentID,
                    WorkticketPriceBookItemID = x.EstimatePriceBookItemID
                }).ToList();
            }
            // The detail screens receive item1, the result of Utility.GetWorkTicket, not the bound
            // item itself.
            var item1 = Utility.GetWorkTicket(item);
            // Item types without a case here navigate nowhere, but the tap counter is still reset
            // below.
            switch (item.ItemType)
            {
                case WorkTicketItemType.Labor:
                    // The tuple shape differs per target. Labour and service-agreement lead with a
                    // WorkOrderItemDetail, while service and material lead with a bool. When there
                    // is no job site, a fresh Guid.NewGuid() is passed in its place.
                    await NavigationService.NavigateToAsync<LabourItemViewModel>(new Tuple<ConstantVariables.WorkOrderItemDetail, WorkOrderMode, ObservableCollection<MaterialsRequired>, WorkTicketItem, ObservableCollection<WorkTicketItem>, Guid, WorkOrderType>(ConstantVariables.WorkOrderItemDetail.DetailTime, Mode, MaterialRequiredList, item1, WorkTicketItems, WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(), WorkOrderData.WorkOrderType), false);
                    break;
                case WorkTicketItemType.Service:
                    // This static flag is set before the navigation call, so it is already in
                    // place when the service screen is created.
                    ServiceItemViewModel.IsNavigateInitial = true;
                    await NavigationService.NavigateToAsync<ServiceItemViewModel>(new Tuple<bool, WorkTicketItem, WorkOrderMode, ObservableCollection<MaterialsRequired>, ObservableCollection<WorkTicketItem>, Guid, WorkOrderType>(false, item1, Mode, MaterialRequiredList, WorkTicketItems, WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(), WorkOrderData.WorkOrderType), false);
                    break;
                case WorkTicketItemType.Material:
                    await NavigationService.NavigateToAsync<MaterialItemViewModel>(new Tuple<bool, WorkTicketItem, WorkOrderMode, ObservableCollection<MaterialsRequired>, ObservableCollection<WorkTicketItem>, Guid, WorkOrderType>(false, item1, Mode, MaterialRequiredList, WorkTicketItems, WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(), WorkOrderData.WorkOrderType), false);
                    break;
                case WorkTicketItemType.ServiceAgreement:
                    await NavigationService.NavigateToAsync<ServiceAgreementItemViewModel>(new Tuple<ConstantVariables.WorkOrderItemDetail, WorkOrderMode, ObservableCollection<MaterialsRequired>, WorkTicketItem, Guid, bool>(ConstantVariables.WorkOrderItemDetail.DetailServiceAgreement, Mode, MaterialRequiredList, item1, WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(), IsPriceOverride), false);
                    break;
            }


            navigateDetailTaps = 0;
            IsBusy = false;
        }

        /// <summary>
        /// Returns null when no line with this ID exists, or when no service-agreement item shares
        /// the line's PriceBookItemID. The agreement itself is then fetched by the
        /// service-agreement item's ID.
        /// </summary>
        private async Task<ServiceAgreement> GetServiceAgreementFromWorkTicketItemId(Guid workTicketItemID)
        {
            ServiceAgreement serviceAgreement = null;
            var workTicketItem = WorkTicketItems?.FirstOrDefault(x => x.ID == workTicketItemID);
            if (workTicketItem != null)
            {
                var serviceAgreementItem = await DataManager.Instance.ServiceAgreementItemService.Get(x => x.PriceBookItemID == workTicketItem.PriceBookItemID);
                if (serviceAgreementItem != null)
                {
                    var service = ViewModelLocator.Resolve<IServiceAgreementService>();
                    serviceAgreement = await service?.GetServiceAgreementByID(serviceAgreementItem.ID);
                }
            }

            return serviceAgreement;
        }

        #endregion

        #region Labour/Materials/Services Items

        public bool ShowMaterials
        {
            get => showMaterials;
            set
            {
                showMaterials = value;
                RaisePropertyChanged(() => ShowMaterials);
            }
        }

        /// <summary>
        /// Setting the count also drives the material list: it is expanded and visible only when
        /// the count is above zero. A count of 0 collapses and hides it.
        /// </summary>
        public int MatItemsCount
        {
            get => matItemsCount;
            set
            {
                matItemsCount = value;
                RaisePropertyChanged(() => MatItemsCount);
                IsMatListExpanded = matItemsCount > 0;
                IsMatItemsListVisible = matItemsCount > 0;
            }
        }

        public MaterialsRequired MatItemToDelete
        {
            get => matItemToDelete;
            set
            {
                matItemToDelete = value;
                RaisePropertyChanged(() => MatItemToDelete);
            }
        }

        public bool ShowMatPopup
        {
            get => showMatPopup;
            set
            {
                showMatPopup = value;
                RaisePropertyChanged(() => ShowMatPopup);
            }
        }

        public bool ShowMatNotDeletePopup
        {
            get => showMatNotDeletePopup;
            set
            {
                showMatNotDeletePopup = value;
                RaisePropertyChanged(() => ShowMatNotDeletePopup);
            }
        }

        public ObservableCollection<MaterialsRequired> MaterialRequiredList
        {
            get => materialRequiredList;
            set
            {
                materialRequiredList = value;
                RaisePropertyChanged(() => MaterialRequiredList);
                // The count is recomputed only when the whole list is replaced. Adding to or
                // removing from the current collection does not go through this setter.
                MatItemsCount = materialRequiredList?.Count ?? 0;
            }
        }

        public bool EditDescriptionPopup
        {
            get => editDescriptionTextPopup;
            set
            {
                editDescriptionTextPopup = value;
                RaisePropertyChanged(() => EditDescriptionPopup);
            }
        }

        #region binding

        public bool IsMatItemsListVisible
        {
            get => isMatItemsListVisible;
            set
            {
                isMatItemsListVisible = value;
                RaisePropertyChanged(() => IsMatItemsListVisible);
            }
        }


        public bool IsMatListExpanded
        {
            get => isMatListExpanded;
            set
            {
                isMatListExpanded = value;
                RaisePropertyChanged(() => IsMatListExpanded);
            }
        }

        public ICommand OnMaterialDescriptionToggleCommand => new Xamarin.Forms.Command<MaterialsRequired>(item =>
        {
            OnMaterialItemDescriptionToggle(item);
        });

        public ICommand MaterialItemsCommand => new Xamarin.Forms.Command(async () => await NavigateToMaterialSelector());

        public ICommand MaterialItemDetailCommand => new Xamarin.Forms.Command<MaterialsRequired>(async (item) =>
        {
            await NavigateToMaterialItemDetail(item);
        });

        #endregion

        #region Materials
        public void SubscribeMessageCenterForMaterialItems()
        {
        }

        /// <summary>
        /// Swaps in the edited line at the index of the line with the same ID, so the list keeps
        /// its order. A null argument or an unknown ID leaves the list unchanged.
        /// </summary>
        private void UpdateItemChanges(WorkTicketItem arg)
        {
            if (arg != null)
            {
                var index = WorkTicketItems.IndexOf(WorkTicketItems.FirstOrDefault(x => x.ID == arg.ID));
                if (index < 0)
                {
                    return;
                }

                // RemoveAt followed by Insert on an ObservableCollection raises a remove and an
                // add notification, so bound views pick up the new instance.
                WorkTicketItems?.RemoveAt(index);
                WorkTicketItems?.Insert(index, arg);
            }
        }

        /// <summary>
        /// Copies the edited fields into the existing entry with the same ID rather than replacing
        /// it, and marks that entry IsDirty. An empty list, a null argument or an unmatched ID
        /// changes nothing, and no new entry is ever added.
        /// </summary>
        private void ModifyWorkOrderMaterialRequired(MaterialsRequired arg)
        {
            if (MaterialRequiredList?.Count > 0 && arg != null)
            {
                MaterialsRequired materialsRequired =
                    MaterialRequiredList?.FirstOrDefault(x => x.ID == arg.ID);
                if (materialsRequired == null)
                    return;

                materialsRequired.Required = arg.Required;
                materialsRequired.Issue = arg.Issue;
                materialsRequired.ParentItemNo = arg.ParentItemNo;
                materialsRequired.ParentLineCounter = arg.ParentLineCounter;
                materialsRequired.ParentDescription = arg.ParentDescription;
                materialsRequired.ParentPriceBookItemID = arg.ParentPriceBookItemID;
                materialsRequired.Note = arg.Note;
                materialsRequired.Description = arg.Description;
                materialsRequired.LocationID = arg.LocationID;
                materialsRequired.Location = arg.Location;
                materialsRequired.LocationMnemonic = arg.LocationMnemonic;
                materialsRequired.UOMCode = arg.UOMCode;
                materialsRequired.UOMID = arg.UOMID;
                materialsRequired.UOMName = arg.UOMName;
                materialsRequired.IsDirty = true;
            }
        }

        /// <summary>
        /// MatItemToDelete also serves as the holder for the item whose description is being edited
        /// in the popup.
        /// </summary>
        private void OnMaterialItemDescriptionToggle(MaterialsRequired item)
        {
            MatItemToDelete = item;
            EditDescriptionPopup = true;
        }

        /// <summary>
        /// Shares navigateDetailTaps with NavigateToItemDetail, so only one detail navigation of
        /// either kind runs at a time.
        /// </summary>
        private async Task NavigateToMaterialItemDetail(MaterialsRequired item)
        {
            IsBusy = true;
            if (navigateDetailTaps == 0)
            {
                navigateDetailTaps++;
            }
            else
            {
                return;
            }

            LoggerService.ACTrackEvent(EstimatePresentation_View, "Open Material Item Detail");

            // Convert.ToString of null gives an empty string, and a failed TryParse leaves
            // Guid.Empty. A missing or unparsable ID is therefore queried as Guid.Empty.
            Guid.TryParse(Convert.ToString(item.ItemId), out var itemId);
            Guid.TryParse(Convert.ToString(item.LocationID), out var locationId);

            var detailsList = await DataManager.Instance.MaterialItemService.GetMaterialItemsForMaterialInventory(locationId, itemId);
            var material = detailsList.FirstOrDefault().ToAutoMap<MaterialItem>();
            // When the material sits at a location other than the user's selected one, its stock
            // figures are replaced with the selected location's row. Each figure falls back to
            // zero when no row exists for that location.
            if (item.LocationID != ConfigurationService.UserInfo.SelectedLocation.LocationId)
            {
                var workTicketLocationStock = await DataManager.Instance.WorkTicketService.GetWorkTicketMaterialItemInventory(item.ItemId);
                if (workTicketLocationStock.Count > 0)
                {
                    var workTicketmap = workTicketLocationStock.FirstOrDefault(x => x.LocationId == ConfigurationService.UserInfo.SelectedLocation.LocationId);
                    var Min = workTicketmap?.Min ?? decimal.Zero;
                    var Max = workTicketmap?.Max ?? decimal.Zero;
                    var Critical = workTicketmap?.Critical ?? decimal.Zero;
                    var ROQ = workTicketmap?.ROQ ?? decimal.Zero;
                    var OpenIssueQuantity = workTicketmap?.OpenIssueQuantity ?? decimal.Zero;
                    var OpenRestockQuantity = workTicketmap?.OpenRestockQuantity ?? decimal.Zero;
                    var OpenTransferQuantityIn = workTicketmap?.OpenTransferQuantityIn ?? decimal.Zero;
                    var OpenTransferQuantityOut = workTicketmap?.OpenTransferQuantityOut ?? decimal.Zero;
                    item.Min = Min;
                    item.Max = Max;
                    item.Critical = Critical;
                    item.ROQ = ROQ;
                    item.OpenIssueQuantity = OpenIssueQuantity;
                    item.OpenRestockQuantity = OpenRestockQuantity;
                    item.OpenTransferQuantityIn = OpenTransferQuantityIn;
                    item.OpenTransferQuantityOut = OpenTransferQuantityOut;
                }
            }

            // Navigation happens only when inventory lookup yields a material. Otherwise the call
            // just resets the tap guard.
            if (material != null)
            {
                await NavigationService.NavigateToAsync<MaterialRequiredItemViewModel>(Tuple.Create(material, item, WorkTicketItems, Mode, false, false), false);
            }

            navigateDetailTaps = 0;
            IsBusy = false;
        }

        /// <summary>
        /// Uses its own counter, materialSelectorTaps, so a repeated tap on the selector is ignored
        /// while the first navigation is in flight. The selector opens only in editable mode, after
        /// the keyboard is hidden.
        /// </summary>
        private async Task NavigateToMaterialSelector()
        {
            if (materialSelectorTaps == 0)
            {
                materialSelectorTaps++;
            }
            else
            {
                return;
            }

            LoggerService.ACTrackEvent(EstimatePresentation_View, "Open Material Item Selector");
            if (IsEditable)
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                await NavigationService.NavigateToAsync<SubCategorySelectorViewModel>(this, false);
            }

            materialSelectorTaps = 0;
        }

        #endregion


        #endregion

        #region Attachments

        #region SFData

        public bool IsAttachmentPresentTextVisible
        {
            get => isAttachmentPresentTextVisible;
            set
            {
                isAttachmentPresentTextVisible = value;
                RaisePropertyChanged(() => IsAttachmentPresentTextVisible);
            }
        }

        public bool IsPricebookPresentTextVisible
        {
            get => isPricebookPresentTextVisible;
            set
            {
                isPricebookPresentTextVisible = value;
                RaisePropertyChanged(() => IsPricebookPresentTextVisible);
            }
        }

        public ObservableCollection<TicketAttachment> TicketAttachments
        {
            get => mockAttachments;
            set
            {
                mockAttachments = value;
                RaisePropertyChanged(() => TicketAttachments);
            }
        }

        public int AttachmentCount
        {
            get => attachmentCount;
            set
            {
                attachmentCount = value;
                RaisePropertyChanged(() => AttachmentCount);
            }
        }

        /// <summary>
        /// Equal values are ignored, so setting the same carousel position raises no
        /// PropertyChanged.
        /// </summary>
        public int Index
        {
            get => index;
            set
            {
                if (value == index)
                {
                    return;
                }

                index = value;
                RaisePropertyChanged(() => Index);
            }
        }

        public ObservableCollection<FileData> AttachmentsForCarousel
        {
            get => attachmentsForCarousel;
            set
            {
                attachmentsForCarousel = value;
                RaisePropertyChanged(() => AttachmentsForCarousel);
            }
        }

        public ObservableCollection<TicketAttachment> PricebookItemsAttachments
        {
            get => pricebookItemsAttachments;
            set
            {
                pricebookItemsAttachments = value;
                RaisePropertyChanged(() => PricebookItemsAttachments);
            }
        }

        public int PricebookItemAttachmentCount
        {
            get => pricebookItemAttachmentCount;
            set
            {
                pricebookItemAttachmentCount = value;
                RaisePropertyChanged(() => PricebookItemAttachmentCount);
            }
        }
        
        /// <summary>
        /// Same rule as Index: an unchanged position raises no notification.
        /// </summary>
        public int PricebookItemsindex
        {
            get => pricebookItemsindex;
            set
            {
                if (value == pricebookItemsindex)
                {
                    return;
                }

                pricebookItemsindex = value;
                RaisePropertyChanged(() => PricebookItemsindex);
            }
        }

        public ObservableCollection<Attachment> PricebookAttachmentsForCarousel
        {
            get => pricebookAttachmentsForCarousel;
            set
            {
                pricebookAttachmentsForCarousel = value;
                RaisePropertyChanged(() => PricebookAttachmentsForCarousel);
            }
        }

        public Attachment EditAttachment
        {
            get => editAttachment;
            set
            {
                editAttachment = value;
                RaisePropertyChanged(() => EditAttachment);
            }
        }

        public FileData EditImageAttachment
        {
            get => editImageAttachment;
            set
            {
                editImageAttachment = value;
                RaisePropertyChanged(() => EditImageAttachment);
            }
        }

        public ObservableCollection<EstimateAttachmentModel> CommonAttachments
        {
            get => commonAttachments;
            set
            {
                commonAttachments = value;
                RaisePropertyChanged(() => CommonAttachments);
            }
        }

        public ICommand ExpandImageAttachmentCommand =>
            new Xamarin.Forms.Command<FileData>(async attachment =>
            {
                await NavigateToSingleViewImage(attachment);
            });

        public ICommand SelectFullImageCommand =>
            new Xamarin.Forms.Command<Attachment>(async attachment =>
            {
                await SelectFullImage(attachment);
            });

        public void SubscribeMessageCenterForAttachments()
        {
            downloader = DependencyService.Get<IDownloader>();

            InitializeAttachmentProperties();
        }

        /// <summary>
        /// The "attachments present" hints appear only in editable mode and only when the matching
        /// count is above zero.
        /// </summary>
        private void PresentationTextShown()
        {
            IsAttachmentPresentTextVisible = IsEditable && AttachmentCount > 0;
            IsPricebookPresentTextVisible = IsEditable && PricebookItemAttachmentCount > 0;
        }

        /// <summary>
        /// Each old collection is cleared before it is replaced, so any view still holding the old
        /// instance sees it empty. CommonAttachments is replaced without being cleared.
        /// </summary>
        private void InitializeAttachmentProperties()
        {
            TicketAttachments?.Clear();
            TicketAttachments = new ObservableCollection<TicketAttachment>();
            AttachmentsForCarousel?.Clear();
            AttachmentsForCarousel = new ObservableCollection<FileData>();
            PricebookItemsAttachments?.Clear();
            PricebookItemsAttachments = new ObservableCollection<TicketAttachment>();
            PricebookAttachmentsForCarousel?.Clear();
            PricebookAttachmentsForCarousel = new ObservableCollection<Attachment>();
            CommonAttachments = new ObservableCollection<EstimateAttachmentModel>();
        }

        /// <summary>
        /// PresentationTextShown reads AttachmentCount and PricebookItemAttachmentCount, so it runs
        /// after the load.
        /// </summary>
        public async Task AttachmentsInitialize()
        {
            await GetAttachments();
            PresentationTextShown();
        }

        private async Task GetAttachments()
        {
            // Without a selected option, CommonAttachments keeps its previous value, and the
            // database load below still runs.
            if (SelectedEstimateOption != null)
            {
                var attachment = await DataManager.Instance.EstimateAttachmentService.GetAllWithChildren(x => x.EstimateOptionID == SelectedEstimateOption.ID);
                // A null result from the service sets CommonAttachments to null, not to an empty
                // collection.
                CommonAttachments = attachment != null ? attachment.ToAutoMap<ObservableCollection<EstimateAttachmentModel>>() : null;
            }

            LoadEstimateAttachmentsFromDB();
        }

        #endregion
        #endregion
    }
}
