using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp.Extension;
using FSMobileApp.Models.BL;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.ItemCart;
using FSMobileApp.Models.Material;
using FSMobileApp.Models.Miscellaneous;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.Estimate;
using FSMobileApp.Services.ItemCart;
using FSMobileApp.Services.Location;
using FSMobileApp.Services.LookUp;
using FSMobileApp.Services.Material;
using FSMobileApp.Services.Navigation;
using FSMobileApp.Services.ServiceAgreement;
using FSMobileApp.Services.Stock;
using FSMobileApp.Services.Ticket;
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Models;
using EvleLio.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FSMobileApp.ViewModels
{
    public partial class EstimateOptionViewModel : ViewModelBase
    {
        /// <summary>
        /// Opens the detail screen that matches the item type. navigateDetailTaps acts as a guard,
        /// so a second tap while a navigation is in progress is ignored.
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
            LoggerService.ACTrackEvent(LoggScreenNames.EstimateOption_View, "Open Item Detail");
            var equipmentPriceBookItemLits = item.EquipmentPriceBookItemLites;
            // A null list compares as false here, so equipment links are loaded only when the list
            // exists and is empty. A null list is left as it is.
            if (equipmentPriceBookItemLits?.Count <= 0)
            {
                var equipmentPriceBookItemList = await DataManager.Instance.EstimateItemLinkedEquipments.Get(1);
                item.EquipmentPriceBookItemLites = equipmentPriceBookItemList.Where(x => x.EstimatePriceBookItemID == item.ID).Select(x => new ItemLinkedEquipment { ID = x.ID, JobSiteEquipmentID = x.JobSiteEquipmentID, WorkticketPriceBookItemID = x.EstimatePriceBookItemID }).ToList();
            }
            var workTicketItem = Utility.GetWorkTicket(item);

            // 1 opens material, 2 labour, 3 service and 4 agreement. Any other type navigates
            // nowhere and only clears the tap guard.
            switch (item.ItemType)
            {
                case 2:
                    // Receivers unpack these tuples by position, and the order differs per target.
                    // Here the detail constant comes first and Mode precedes the item, unlike the
                    // service and material tuples. When there is no job site, a new random ID is
                    // passed in its place.
                    await NavigationService.NavigateToAsync<LabourItemViewModel>(Tuple.Create(ConstantVariables.WorkOrderItemDetail.LabourItem,
                                                                                              Mode,
                                                                                              MaterialRequiredList,
                                                                                              workTicketItem,
                                                                                              WorkTicketItems,
                                                                                              WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(),
                                                                                              WorkOrderData.WorkOrderType) as object, false);
                    break;
                case 3:
                    // This static flag must be set before navigating so the service screen sees it
                    // while initialising.
                    ServiceItemViewModel.IsNavigateInitial = true;

                    await NavigationService.NavigateToAsync<ServiceItemViewModel>(Tuple.Create(false,
                                                                                        workTicketItem,
                                                                                        Mode,
                                                                                        MaterialRequiredList,
                                                                                        WorkTicketItems,
                                                                                        WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(),
                                                                                        WorkOrderData.WorkOrderType) as object, false);
                    break;
                case 1:
                    await NavigationService.NavigateToAsync<MaterialItemViewModel>(Tuple.Create(false,
                                                                                        workTicketItem,
                                                                                        Mode,
                                                                                        MaterialRequiredList,
                                                                                        WorkTicketItems,
                                                                                        WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(),
                                                                                        WorkOrderData.WorkOrderType) as object, false);
                    break;
                case 4:
                    await NavigationService.NavigateToAsync<ServiceAgreementItemViewModel>(Tuple.Create(ConstantVariables.WorkOrderItemDetail.ServiceAgreementItem,
                                                                                        Mode,
                                                                                        MaterialRequiredList,
                                                                                        workTicketItem,
                                                                                        WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(),
                                                                                        IsPriceOverride), false);

                    break;
            }
            // Reached after every branch, so the next tap is accepted again.
            navigateDetailTaps = 0;
            IsBusy = false;
        }

        /// <summary>
        /// Returns null when the item is not in WorkTicketItems or no service agreement item
        /// matches its price book item.
        /// </summary>
        private async Task<ServiceAgreement> GetServiceAgreementFromWorkTicketItemId(Guid workTicketItemID)
        {
            ServiceAgreement serviceAgreement = null;
            WorkTicketItem workTicketItem = WorkTicketItems?.FirstOrDefault(x => x.ID == workTicketItemID);
            if (workTicketItem != null)
            {
                var serviceAgreementItem = await DataManager.Instance.ServiceAgreementItemService.Get(x => x.PriceBookItemID == workTicketItem.PriceBookItemID, 1);
                if (serviceAgreementItem != null)
                {
                    serviceAgreement = await ViewModelLocator.Resolve<IServiceAgreementService>()?.GetServiceAgreementByID(serviceAgreementItem.ID);
                }
            }
            return serviceAgreement;
        }

        public void ToggleSaveButton()
        {
            // An edit marks both the whole screen and the items tab as changed.
            IsEditChangedDirty = IsItemTabDirty = true;
        }


        #region ----------Material Related Commands And Properties

        public bool ShowMaterials
        {
            get
            {
                return showMaterials;
            }
            set
            {
                showMaterials = value;
                RaisePropertyChanged(() => ShowMaterials);
            }
        }

        public int MatItemsCount
        {
            get
            {
                return matItemsCount;
            }
            set
            {
                matItemsCount = value;
                RaisePropertyChanged(() => MatItemsCount);
                // Any new count re-expands and re-shows the material list, so every replacement of
                // MaterialRequiredList also opens it again.
                IsMatListExpanded = matItemsCount > 0;
                IsMatItemsListVisible = matItemsCount > 0;
            }
        }

        public MaterialsRequired MatItemToDelete
        {
            get
            {
                return matItemToDelete;
            }
            set
            {
                matItemToDelete = value;
                RaisePropertyChanged(() => MatItemToDelete);
            }
        }

        public bool ShowMatPopup
        {
            get
            {
                return showMatPopup;
            }
            set
            {
                showMatPopup = value;
                RaisePropertyChanged(() => ShowMatPopup);
            }
        }

        public bool ShowMatNotDeletePopup
        {
            get
            {
                return showMatNotDeletePopup;
            }
            set
            {
                showMatNotDeletePopup = value;
                RaisePropertyChanged(() => ShowMatNotDeletePopup);
            }
        }

        public ObservableCollection<MaterialsRequired> MaterialRequiredList
        {
            get
            {
                return materialRequiredList;
            }
            set
            {
                materialRequiredList = value;
                RaisePropertyChanged(() => MaterialRequiredList);
                // The count is recomputed only when the whole list is replaced. Adding to or
                // removing from the collection does not update it, which is why the
                // "MaterialRequiredUpdate" handler recounts.
                MatItemsCount = materialRequiredList?.Count ?? 0;
            }
        }

        public bool EditDescriptionPopup
        {
            get
            {
                return editDescriptionTextPopup;
            }
            set
            {
                editDescriptionTextPopup = value;
                RaisePropertyChanged(() => EditDescriptionPopup);
            }
        }

        public bool IsMatItemsListVisible
        {
            get
            {
                return isMatItemsListVisible;
            }
            set
            {
                isMatItemsListVisible = value;
                RaisePropertyChanged(() => IsMatItemsListVisible);
            }
        }

        public bool IsMatListExpanded
        {
            get
            {
                return isMatListExpanded;
            }
            set
            {
                isMatListExpanded = value;
                RaisePropertyChanged(() => IsMatListExpanded);
            }
        }
        #endregion

        #region ----- Material Related Commands And Methods
        public ICommand OnMaterialDescriptionToggleCommand => new Command<MaterialsRequired>((item) =>
        {
            OnMaterialItemDescriptionToggle(item);
        });

        public ICommand MaterialItemsCommand => new Command(async () =>
        {
            await NavigateToMaterialSelector();
        });

        public ICommand MaterialItemDetailCommand => new Command<MaterialsRequired>(async (item) =>
        {
            await NavigateToMaterialItemDetail(item);
        });

        public ICommand DeleteMaterialItemCommand => new Command<MaterialsRequired>((item) =>
        {
            DeleteMatItem(item);
        });

        public ICommand MaterialCancelCommand => new Command(CancelDeletePopup);

        public ICommand MaterialDeleteCommand => new Command<MaterialsRequired>(async (materialItem) =>
        {
            await Delete(materialItem);
        });

        /// <summary>
        /// Unsubscribing first keeps repeated calls from stacking handlers that would each run once
        /// per message. Message names and sender types must match the publishers exactly, because
        /// MessagingCenter matches on both.
        /// </summary>
        public void SubscribeMessageCenterForMaterialItems()
        {
            MessagingCenter.Unsubscribe<SubCategorySelectorViewModel, bool>(this, "MaterialRequiredUpdate");
            MessagingCenter.Subscribe<SubCategorySelectorViewModel, bool>(this, "MaterialRequiredUpdate", (sender, arg) =>
            {
                MatItemsCount = MaterialRequiredList?.Count ?? 0;
                IsMatItemsListVisible = MaterialRequiredList?.Count > 0;
            });
            MessagingCenter.Unsubscribe<MaterialItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail");
            MessagingCenter.Subscribe<MaterialItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail", (sender, arg) =>
            {
                UpdateItemChanges(arg);
            });
            MessagingCenter.Unsubscribe<WorkTicketItem, WorkTicketItem>(this, "UpdateRequiredQty");
            MessagingCenter.Subscribe<WorkTicketItem, WorkTicketItem>(this, "UpdateRequiredQty", (sender, arg) =>
            {
                UpdateRequiredQtyOfMaterials(arg);
            });
            MessagingCenter.Unsubscribe<MaterialRequiredItemViewModel, MaterialsRequired>(this, "MaterialItemDetail");
            MessagingCenter.Subscribe<MaterialRequiredItemViewModel, MaterialsRequired>(this, "MaterialItemDetail", (sender, arg) =>
            {
                ModifyWorkOrderMaterialRequired(arg);
            });
            MessagingCenter.Unsubscribe<MaterialRequiredItemViewModel, MaterialsRequired>(this, "DeleteMateriaItem");
            MessagingCenter.Subscribe<MaterialRequiredItemViewModel, MaterialsRequired>(this, "DeleteMateriaItem", async (sender, arg) =>
            {
                await Delete(arg);
            });
        }

        private void UpdateItemChanges(WorkTicketItem arg)
        {
            if (arg != null)
            {
                // The item is replaced at the same index so its position is kept and the
                // collection raises remove and insert notifications. Items not already in the list
                // are ignored.
                var index = WorkTicketItems.IndexOf(x => x.ID == arg.ID);
                if (index < 0)
                {
                    return;
                }

                WorkTicketItems?.RemoveAt(index);
                WorkTicketItems?.Insert(index, arg);
            }
        }

        /// <summary>
        /// Fields are copied onto the existing instance rather than replacing it, so anything
        /// already holding a reference sees the change. ID and ItemId are not copied. An unknown ID
        /// or an empty list leaves everything unchanged.
        /// </summary>
        private void ModifyWorkOrderMaterialRequired(MaterialsRequired arg)
        {
            if (MaterialRequiredList?.Count > 0 && arg != null)
            {
                var oldItem = MaterialRequiredList?.FirstOrDefault(x => x.ID == arg.ID);
                if (oldItem == null)
                {
                    return;
                }
                oldItem.Required = arg.Required;
                oldItem.Issue = arg.Issue;
                oldItem.ParentItemNo = arg.ParentItemNo;
                oldItem.ParentLineCounter = arg.ParentLineCounter;
                oldItem.ParentDescription = arg.ParentDescription;
                oldItem.ParentPriceBookItemID = arg.ParentPriceBookItemID;
                oldItem.Note = arg.Note;
                oldItem.Description = arg.Description;
                oldItem.LocationID = arg.LocationID;
                oldItem.Location = arg.Location;
                oldItem.LocationMnemonic = arg.LocationMnemonic;
                oldItem.UOMCode = arg.UOMCode;
                oldItem.UOMID = arg.UOMID;
                oldItem.UOMName = arg.UOMName;
                oldItem.IsDirty = true;
            }
        }


        public async Task GetMaterialItems()
        {
            if (SelectedEstimateOption != null)
            {
                var materialRequriedList = await estimateService.GetEstimateOptionMaterialItems(SelectedEstimateOption.ID);
                // The list is shown in LineCounter order. A null result from the service clears
                // the list, and the count becomes 0.
                MaterialRequiredList = materialRequriedList?.ToAutoMap<List<MaterialsRequired>>().OrderBy(x => x.LineCounter).ToObservableCollection();
            }
        }

        private void OnMaterialItemDescriptionToggle(MaterialsRequired item)
        {
            // The description popup reuses MatItemToDelete as its current item.
            MatItemToDelete = item;
            EditDescriptionPopup = true;
        }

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
            LoggerService.ACTrackEvent(LoggScreenNames.EstimateOption_View, "Open Material Item Detail");
            // If parsing fails, the lookup receives Guid.Empty.
            Guid.TryParse(Convert.ToString(item.ItemId), out Guid entityId);
            Guid.TryParse(Convert.ToString(item.LocationID), out Guid parentId);
            List<MaterialItemModel> materialItemModels = await DataManager.Instance.MaterialItemService.GetMaterialItemsForMaterialInventory(parentId, entityId);
            var materialItem = materialItemModels.FirstOrDefault().ToAutoMap<MaterialItem>();
            // Stock levels are fetched only when the material sits at a location other than the
            // user's selected one. The item's values are then overwritten with the selected
            // location's row, or zero when that location has no row.
            if (item.LocationID != ConfigurationService.UserInfo.SelectedLocation.LocationId)
            {
                var locationStock = await DataManager.Instance.WorkTicketService.GetWorkTicketMaterialItemInventory(item.ItemId);
                if (locationStock.Count > 0)
                {
                    var stockItem = locationStock.FirstOrDefault(x => x.LocationId == ConfigurationService.UserInfo.SelectedLocation.LocationId);
                    item.Min = stockItem?.Min ?? 0;
                    item.Max = stockItem?.Max ?? 0;
                    item.Critical = stockItem?.Critical ?? 0;
                    item.ROQ = stockItem?.ROQ ?? 0;
                    item.OpenIssueQuantity = stockItem?.OpenIssueQuantity ?? 0;
                    item.OpenRestockQuantity = stockItem?.OpenRestockQuantity ?? 0;
                    item.OpenTransferQuantityIn = stockItem?.OpenTransferQuantityIn ?? 0;
                    item.OpenTransferQuantityOut = stockItem?.OpenTransferQuantityOut ?? 0;
                }
            }
            // Without a matching material item, no navigation happens, but the tap guard is still
            // reset below.
            if (materialItem != null)
            {
                // The tuple order must match what MaterialRequiredItemViewModel unpacks.
                await NavigationService.NavigateToAsync<MaterialRequiredItemViewModel>(Tuple.Create(materialItem, item, WorkTicketItems, Mode, false, false) as object, false);
            }
            navigateDetailTaps = 0;
            IsBusy = false;
        }

        public void DeleteMatItem(MaterialsRequired material)
        {
            LoggerService.ACTrackEvent(LoggScreenNames.MATERIALS_REQUIRED, "Open delete item popup");
            MatItemToDelete = material;
            // A material with a pending issue quantity or an already issued quantity cannot be
            // deleted. The same popup then only informs, and its cancel button reads OK.
            bool showIssuedQty = material.Issue > 0 || material.IssuedQty > 0;

            if (!showIssuedQty)
            {
                DeleteMessage = string.Format(AppResources.ConfirmDelete, material.ItemNo);
                DeleteTitle = AppResources.DeleteItemTitle;
            }
            else
            {
                DeleteMessage = string.Format(AppResources.DeleteMaterialItem, material.ItemNo);
                DeleteTitle = AppResources.CannotDeleteTitle;
            }

            ShowMatPopup = true;
            // Both flags are set together. The not-delete flag alone tells the view which variant
            // of the material popup to show.
            ShowMatNotDeletePopup = showIssuedQty;
            CancelTitle = showIssuedQty ? AppResources.OkButtonTitle : AppResources.CancelNavTitle;
        }

        #endregion
    }
}
