#region Namespace

using FSMobileApp.Behaviors;
using FSMobileApp.Extension;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

#endregion Namespace

namespace FSMobileApp.ViewModels
{
    public partial class EstimateOptionViewModel : ViewModelBase
    {
        #region WorkerOperations

        /// <summary>
        /// Modifies a work order item.
        /// </summary>
        /// <param name="arg">The argument.</param>
        private async Task ModifyWorkOrderItem(WorkTicketItem arg)
        {
            if (arg != null)
            {
                var item = WorkTicketItems?.FirstOrDefault(x => x.ID == arg.ID);
                // IDs not in the list are ignored.
                if (item == null)
                {
                    return;
                }

                // Null equipment IDs compare as Guid.Empty on both sides. If the current item has
                // no equipment list, equalEq is null and equipment changes alone never enable
                // saving.
                bool? equalEq = item.EquipmentPriceBookItemLites?.Select(x => x.JobSiteEquipmentID ?? Guid.Empty).ToList().EquivalentTo(arg.EquipmentPriceBookItemLites?.Select(x => x.JobSiteEquipmentID ?? Guid.Empty).ToList() ?? new List<Guid>());

                // This runs before the values are copied below, because afterwards the item would
                // always match arg. Save is enabled only when a field actually differs.
                if (!string.Equals(arg.Description, item.Description) || !arg.Price.Equals(item.Price) || !arg.ActualSellingPrice.Equals(item.ActualSellingPrice)
                    || !arg.Quantity.Equals(item.Quantity) || arg.Note != item.Note || equalEq is bool && equalEq == false)
                {
                    ToggleSaveButton();
                }

                item.Description = arg.Description;
                item.Price = arg.Price;
                // The selling price is recalculated from arg rather than copied, even though the
                // change check above compared arg.ActualSellingPrice.
                item.ActualSellingPrice = arg.CalculateSellingPrice();
                item.IsPriceChanged = arg.IsPriceChanged;
                item.Quantity = arg.Quantity;
                item.Note = arg.Note;
                item.EquipmentPriceBookItemLites = arg.EquipmentPriceBookItemLites;

                // Stored links for this item are deleted before the current list is inserted, so
                // storage mirrors the list. A null or empty list leaves the item with no linked
                // equipment.
                var equpmentList = await DataManager.Instance.ItemLinkedEquipmentService.Get(1);
                var equpmentListForDelete = equpmentList?.Where(x => x.WorkticketPriceBookItemID == item.ID);
                await DataManager.Instance.ItemLinkedEquipmentService.DeleteAllWithChildren(equpmentListForDelete, 1);

                if (item.EquipmentPriceBookItemLites != null && item.EquipmentPriceBookItemLites.Any())
                {
                    var priceBook = item.EquipmentPriceBookItemLites
                        .Select(x =>
                            new EvleLio.Entity.FS.ItemLinkedEquipment
                            {
                                ID = x.ID,
                                JobSiteEquipmentID = x.JobSiteEquipmentID,
                                WorkticketPriceBookItemID = x.WorkticketPriceBookItemID
                            }).ToList();

                    await DataManager.Instance.ItemLinkedEquipmentService.InsertAll(priceBook, 1);
                }

                if (!string.IsNullOrEmpty(arg.WorkStatusName))
                {
                    // The code and the name both take the GetStatus result. The ID is then looked
                    // up by that code.
                    item.WorkStatusCode = ConstantVariables.GetStatus(arg.WorkStatusName);
                    item.WorkStatusName = ConstantVariables.GetStatus(arg.WorkStatusName);

                    item.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(item.WorkStatusCode);
                }

                if (arg.ItemType == (int)WorkTicketItemType.PriceOverride)
                {
                    SetPriceOverrideID(arg.ID);
                }
            }
        }

        public async Task PriceOverride(Guid workTicketItemID)
        {
            // The flag is set before applying, so SetPriceOverrideID below sees it.
            setPriceOverrideBoolToWorkTicketItem(workTicketItemID, true);

            // We get serviceAgreement from selected priceOverrideItem...
            var serviceAgreement = await GetServiceAgreementFromWorkTicketItemId(workTicketItemID);

            // ...apply price override for us...
            if (serviceAgreement != null)
            {
                await Utility.ApplyPriceOverride(WorkTicketItems?.ToList(), serviceAgreement);

                // ...update an item list with price override behavior...
                SetPriceOverrideID(workTicketItemID);
            }
        }

        public async Task DeleteItem(WorkTicketItem item)
        {
            LoggerService.ACTrackEvent(EstimateEvents.Estimate_DeleteItem, "Open Delete Item Popup");
            ItemToDelete = item;
            // Deleting the price-override item that is in use goes through a separate
            // confirmation, which removes the override first. Everything else uses the standard
            // delete popup.
            if (IsPriceOverride && item.ItemType == (int)WorkTicketItemType.PriceOverride && item.IsUsedToOverridePrice)
            {
                await DeleteItemWhenApplyPriceOverride(item);
                return;
            }
            ShowNotDeletePopup = false;
            DeleteMessage = string.Format(AppResources.ConfirmItemDelete, ItemToDelete.ItemNumber);
            DeleteTitle = AppResources.DeleteItemTitle;
            CancelTitle = AppResources.CancelNavTitle;
            ShowItemPopup = true;
        }

        public async Task Delete(WorkTicketItem item)
        {
            LoggerService.ACTrackEvent(EstimateEvents.Estimate_PricebookItems, "Delete");
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the deletion is posted to the main thread. This task completes once the
                // post is queued, not when the item is actually removed.
                await System.Threading.Tasks.Task.Run(() =>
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

        private void AddMaterialItemAssociateToList(MaterialsRequired arg)
        {
            if (arg != null)
            {
                // The material is tied to the current ticket. Duplicates by ID are not added, and
                // the list is created on first use.
                arg.TicketID = TicketId;

                var item = MaterialRequiredList?.FirstOrDefault(x => x.ID == arg.ID);
                if (item == null)
                {
                    if (MaterialRequiredList == null)
                    {
                        MaterialRequiredList = new ObservableCollection<MaterialsRequired>();
                    }
                    MaterialRequiredList.Add(arg);
                }
            }
        }

        public void DeleteWorkOrderItem(WorkTicketItem item)
        {
            var hasData = WorkTicketItems?.Count > 0;
            if (hasData)
            {
                var selectedModel = WorkTicketItems?.FirstOrDefault(x => x.ID == item.ID);
                if (selectedModel != null)
                {
                    WorkTicketItems?.Remove(selectedModel);
                    ItemsCount = WorkTicketItems?.Count ?? 0;
                    DeletePricebookAttachments(selectedModel);
                    int lineCounter = 0;
                    WorkTicketItems?.ForEach(obj => obj.LineCounter = ++lineCounter);
                    ToggleSaveButton();
                    SetPriceOverrideTextVisiblity();
                }
            }

            var selectedIds = MaterialRequiredList?.Count > 0;
            if (selectedIds)
            {
                // The match uses the passed item's LineCounter. The removed instance was taken out
                // before renumbering, so it still holds its old line number. A missing
                // ParentLineCounter converts to 0.
                var allItems = MaterialRequiredList?.Where(x => x?.ParentPriceBookItemID == item?.ID && item?.LineCounter == Convert.ToInt32(x?.ParentLineCounter)).ToList();

                // This iterates a separate list, so removing from MaterialRequiredList does not
                // disturb the loop.
                for (var i = 0; i < allItems?.Count; i++)
                {
                    MaterialRequiredList?.Remove(allItems[i]);
                }
            }

            if (MaterialRequiredList?.Count > 0)
            {
                // Each material is re-pointed at its parent's new line number. A material whose
                // parent is no longer in the list is left without a line number.
                MaterialRequiredList?.ForEach(x =>
                   x.ParentLineCounter =
                   Convert.ToString(
                       WorkTicketItems?.FirstOrDefault(y => y.ID == x.ParentPriceBookItemID)?.LineCounter));
            }
        }

        private async Task DeleteItemWhenApplyPriceOverride(WorkTicketItem item)
        {
            if (await DialogService.ShowOptionsAlertAsync(string.Format(AppResources.RemoveServiceItemStaticLabel, item.ItemNumber), "", AppResources.Yes, AppResources.No))
            {
                // The override is removed before the item is deleted, so prices are reset while
                // the flagged item still exists. Answering No leaves everything unchanged.
                await RemovePriceOverride();
                await Delete(item);
            }
        }

        public async Task RemovePriceOverride()
        {
            // We get currently price override selected item from item list...
            var alreadyPriceOverrideModel = WorkTicketItems?.FirstOrDefault(x => x.IsUsedToOverridePrice);
            if (alreadyPriceOverrideModel != null)
            {
                setPriceOverrideBoolToWorkTicketItem(alreadyPriceOverrideModel.ID, false);

                // ...get the service agreement, then remove it...
                var serviceAgreement = await GetServiceAgreementFromWorkTicketItemId(alreadyPriceOverrideModel.ID);
                var selectedServiceAgreement = ActiveServiceAgreements?.FirstOrDefault(x => x.ServiceAgreementItemID == serviceAgreement.ServiceAgreementItemID);
                if (selectedServiceAgreement != null)
                {
                    ActiveServiceAgreements?.Remove(selectedServiceAgreement);
                }

                // ...and finally reset value for priceOverride to false
                await Utility.ApplyPriceOverride(WorkTicketItems?.ToList());

                SetPriceOverrideID(alreadyPriceOverrideModel.ID);
            }
        }

        private void setPriceOverrideBoolToWorkTicketItem(Guid workTicketItemID, bool isPriceOverride)
        {
            var workTicketItem = WorkTicketItems?.FirstOrDefault(x => x.ID == workTicketItemID);

            if (workTicketItem != null)
            {
                workTicketItem.IsUsedToOverridePrice = isPriceOverride;
            }
        }

        private async Task AddPriceOverrideAgreementToList()
        {
            // We get currently price override selected item from item list...
            var alreadyPriceOverrideModel = WorkTicketItems?.FirstOrDefault(x => x.IsUsedToOverridePrice);

            // ...so we are able to get applied service agreement
            var serviceAgreement = await GetServiceAgreementFromWorkTicketItemId(alreadyPriceOverrideModel.ID);

            //...we add this service agreement in list only if it doesn't exist...
            if (serviceAgreement != null && ActiveServiceAgreements.FirstOrDefault(x => x.ServiceAgreementItemID == serviceAgreement.ServiceAgreementItemID) == null)
            {
                serviceAgreement.IsPriceOverride = true;
                ActiveServiceAgreements.Add(serviceAgreement);
            }
        }

        private async void NewWorkOrderItem(WorkTicketItem arg)
        {
            if (arg != null)
            {
                arg.TicketID = WorkOrderData.ID;
                // An item already in the list by ID is not added again, but the count and save
                // state are still refreshed.
                var item = WorkTicketItems?.FirstOrDefault(x => x.ID == arg.ID);
                if (item == null)
                {
                    WorkTicketItems.Add(arg);
                    await LoadPricebookItemsAttachments(arg,true);
                    SetPriceOverrideTextVisiblity();

                }
                ItemsCount = WorkTicketItems?.Count ?? 0;
                ToggleSaveButton();
            }
        }

        private void SetPriceOverrideID(Guid workTicketID)
        {
            // This is true only when the given ID is a price-override item that is currently
            // flagged. Passing any other ID clears IsPriceOverride.
            IsPriceOverride = WorkTicketItems?.Where(x => x.ID == workTicketID && x.ItemType == (int)WorkTicketItemType.PriceOverride)
                .Any(x => x.IsUsedToOverridePrice) ?? false;

            SetPriceOverrideTextVisiblity();
            ToggleSaveButton();
        }

        private void SetPriceOverrideTextVisiblity()
        {
            // This shows the text if any item is flagged, independently of IsPriceOverride.
            IsPriceOverrideTextVisibility = WorkTicketItems?.Any(x => x.IsUsedToOverridePrice) ?? false;
        }

        #endregion WorkerOperations

        #region Navigation

        /// <summary>
        /// Navigates to add item.
        /// </summary>
        private async Task NavigateToPriceSelector()
        {
            // The counter blocks a second navigation while the first is still open. It is reset
            // once navigation returns.
            if (priceBookSelectorTaps == 0)
            {
                priceBookSelectorTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(PricebookItemsEvents.EstimateOption_View, "Open Pricebook Selector");
            await NavigationService.NavigateToAsync<PriceBookSubCategorySelectorViewModel>(Tuple.Create(this, WorkOrderData.JobSite));
            priceBookSelectorTaps = 0;
        }

        private void OpenNotePopup(WorkTicketItem item)
        {
            NoteText = item.Note;
            NotePopup = true;
        }

        private void CloseNotePopup()
        {
            NotePopup = false;
        }

        #endregion Navigation
    }
}
