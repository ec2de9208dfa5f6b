using AutoMapper;
using FSMobileApp.Constants;
using FSMobileApp.Database;
using FSMobileApp.Extension;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Models.Ticket;
using FSMobileApp.MWMServices;
using FSMobileApp.MWMServices.SEStructures;
using FSMobileApp.Services.Barcode;
using FSMobileApp.Services.Communicator;
using FSMobileApp.Services.Company;
using FSMobileApp.Services.Employee;
using FSMobileApp.Services.Estimate;
using FSMobileApp.Services.EstimateStatus;
using FSMobileApp.Services.FS;
using FSMobileApp.Services.OrganizationProperty;
using FSMobileApp.Services.PartsInventory;
using FSMobileApp.Services.PartsInventoryMovement;
using FSMobileApp.Services.Payment;
using FSMobileApp.Services.PriceBook;
using FSMobileApp.Services.PriceBookService;
using FSMobileApp.Services.ServiceAgreement;
using FSMobileApp.Services.ServiceZone;
using FSMobileApp.Services.Settings;
using FSMobileApp.Services.Ticket;
using FSMobileApp.Services.TicketStatus;
using FSMobileApp.Services.User;
using FSMobileApp.Services.WorkType;
using FSMobileApp.Views;
using FSMobileApp.Views.Payment;
using FSMobileApp.Views.PriceBook;
using FSMobileApp.Views.ServiceAgreements;
using FSMobileApp.Views.Settings;
using FSMobileApp.Views.Ticket;
using FSMobileApp.Views.Ticket.NewViews;
using EvleLio.API.AzureDB.SP;
using EvleLio.Api.SP;
using EvleLio.Common;
using EvleLio.DTO.ResponseDTO;
using EvleLio.Entity.Core;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Enums;
using EvleLio.Utils;
using Syncfusion.SfRichTextEditor.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static FSMobileApp.Enums.ApplicationEnum;
namespace FSMobileApp.ViewModels
{
	public partial class EstimatePresentationViewModel : Base.ViewModelBase
	{
		/// <summary>
		/// Returns false when the user declines a prompt or when both the estimate and the work
		/// order carry a price override. Returns true otherwise, after copying one side's agreement
		/// prices onto the other when only one side has an override.
		/// </summary>
		private async Task<bool> ServiceAgreementValidations(ObservableCollection<WorkTicketItem> workItems)
		{
			var isPriceOverrideExist = this.WorkTicketItems.Any(x => x.IsUsedToOverridePrice == true);
			var isPriceOverrideExistWorkOrder = workItems.Any(x => x.IsUsedToOverridePrice == true);
			// This covers the case where neither side has an override item. The expiry prompt is
			// only reached when active agreements exist.
			if (ActiveServiceAgreements.Count > 0 && !isPriceOverrideExistWorkOrder && !isPriceOverrideExist)
			{
				// Prompts when at least one active agreement's ExpirationDate is earlier than the
				// current UTC time.
				var isAllExpired = ActiveServiceAgreements.Any(x => x.ExpirationDate < DateTime.UtcNow);
				if (isAllExpired)
				{
					if (!await this.DialogService?.ShowOptionsAlertAsync(AppResources.EstimateSAExpiredWarning, "", AppResources.Yes, AppResources.No))
					{
						return false;
					}
				}
			}
			else if (isPriceOverrideExist && !isPriceOverrideExistWorkOrder)
			{
				if (!await this.DialogService?.ShowOptionsAlertAsync(AppResources.CanMergeEstimateSAWarning, "", AppResources.Yes, AppResources.No))
				{
					return false;
				}
				//update work order items
				var workOrderPriceOverrideItem = this.WorkTicketItems?.FirstOrDefault(x => x.IsUsedToOverridePrice == true);
				var estimateServiceAgreement = await this.GetServiceAgreementFromWorkTicketItemId(workOrderPriceOverrideItem.ID);//get estimate sa
				if (estimateServiceAgreement != null)
					await Base.Utility.ApplyPriceOverride(workItems?.ToList(), estimateServiceAgreement);//update work order items with estimate sa
			}
			else
			{
				// Only the work order has an override. After confirmation, the work order's
				// agreement prices are applied to the estimate items.
				if (!isPriceOverrideExist && isPriceOverrideExistWorkOrder)
				{
					//ask customer if he wants to merge two sa
					if (!await this.DialogService?.ShowOptionsAlertAsync(AppResources.CanMergeWorkOrderSAWarning, "", AppResources.Yes, AppResources.No))
					{
						return false;
					}

					//get active psa
					var workTicketItemPriceOverride = workItems?.FirstOrDefault(x => x.IsUsedToOverridePrice == true);
					if (workTicketItemPriceOverride != null)
					{
						// The agreement item is matched by the override item's PriceBookItemID.
						// The agreement is then fetched by that agreement item's ID.
						var saItem = await EvleLio.Utils.DataManager.Instance.ServiceAgreementItemService.Get(x => x.PriceBookItemID == workTicketItemPriceOverride.PriceBookItemID);
						if (saItem != null)
						{
							var workOrderServiceAgreement = await Base.ViewModelLocator.Resolve<IServiceAgreementService>()?.GetServiceAgreementByID(saItem.ID);//get workorder sa
							if (workOrderServiceAgreement != null)
								await Base.Utility.ApplyPriceOverride(WorkTicketItems?.ToList(), workOrderServiceAgreement); //update estimate items with workorder sa
						}
					}
				}
				else if (isPriceOverrideExist && isPriceOverrideExistWorkOrder)
				{
					// Two overriding agreements cannot be merged, so the merge always stops here.
					await this.DialogService.ShowAlertAsync(FSMobileApp.AppResources.CanNotMergeSAError, "", FSMobileApp.AppResources.OkButtonTitle);
					return false;
				}
			}
			return true;
		}
		public string CancelTitle
		{
			get
			{
				return cancelTitle;
			}
			set
			{
				cancelTitle = value;
				this.RaisePropertyChanged(() => CancelTitle);
			}
		}

		public bool IsPriceOverride
		{
			get
			{
				return isPriceOverride;
			}
			set
			{
				isPriceOverride = value;
				if (value)
				{
					AddPriceOverrideAgreementToList();
				}
				this.RaisePropertyChanged(() => IsPriceOverride);
			}
		}

		public ObservableCollection<WorkTicketItem> WorkTicketItems
		{
			get
			{
				return ticketItems;
			}
			set
			{
				ticketItems = value;
				// Setting the items also updates ItemsCount, which expands the list whenever it is
				// non-empty.
				ItemsCount = ticketItems.Count();
				this.RaisePropertyChanged(() => WorkTicketItems);
			}
		}
		public int ItemsCount
		{
			get
			{
				return itemsCount;
			}
			set
			{

				itemsCount = value;
				IsListExpanded = itemsCount > 0 ? true : false;
				this.RaisePropertyChanged(() => ItemsCount);
			}
		}
		public bool IsListExpanded
		{
			get
			{
				return isListExpanded;
			}
			set
			{
				isListExpanded = value;
				this.RaisePropertyChanged(() => IsListExpanded);
			}
		}
		public bool IsPriceOverrideTextVisibility
		{
			get
			{
				return isPriceOverrideTextVisibility;
			}
			set
			{
				isPriceOverrideTextVisibility = value;
				this.RaisePropertyChanged(() => IsPriceOverrideTextVisibility);
			}
		}
		public string NoteText
		{
			get
			{
				return noteText;
			}
			set
			{
				noteText = value;
				this.RaisePropertyChanged(() => NoteText);
			}
		}
		public bool NotePopup
		{
			get
			{
				return notePopup;
			}
			set
			{
				notePopup = value;
				this.RaisePropertyChanged(() => NotePopup);
			}
		}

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
		public async Task GetActiveServiceAgreements(IServiceAgreementService serviceAgreementService)
		{
			var data = await serviceAgreementService?.GetActiveServiceAgreements(WorkOrderData?.JobSite?.ID);
			this.ActiveServiceAgreements = data;
			// A null result becomes an empty list so that later Count and Add calls on it work.
			this.ActiveServiceAgreements = this.ActiveServiceAgreements ?? new List<ServiceAgreement>();
		}

		public void SubscribeMessageCenterForItems()
		{

		}

		private async Task GetOptionItems(int optionNo)
		{
			if (SelectedEstimateOption != null)
			{
				var items = await estimateService.GetEstimateOptionItems(SelectedEstimateOption.ID);
				// Items are shown in LineCounter order, and each selling price is recomputed after
				// mapping.
				this.WorkTicketItems = items?.ToAutoMap<List<WorkTicketItem>>()?.OrderBy(x => x.LineCounter)?.ToObservableCollection();
				this.WorkTicketItems?.ForEach(x =>
								{
									x.ActualSellingPrice = x.CalculateSellingPrice();
								});
				// Setting this to true triggers the setter, which adds the overriding agreement to
				// ActiveServiceAgreements.
				IsPriceOverride = this.WorkTicketItems?.Any(x => x.IsUsedToOverridePrice == true) == true;
				SetPriceOverrideTextVisiblity();
			}
		}
		private void AddMaterialItemAssociateToList(MaterialsRequired arg)
		{

			if (arg != null)
			{
				arg.TicketID = TicketId;
				// A material whose ID is already listed is not added again. The list is created on
				// first add.
				var material = this.MaterialRequiredList?.FirstOrDefault(x => x.ID == arg.ID);
				if (material == null)
				{
					if (this.MaterialRequiredList == null)
					{
						this.MaterialRequiredList = new ObservableCollection<MaterialsRequired>();
					}
					this.MaterialRequiredList.Add(arg);
				}
			}
		}
		private async Task GetOptionMaterialItems()
		{
			if (SelectedEstimateOption != null)
			{
				var items = await estimateService.GetEstimateOptionMaterialItems(SelectedEstimateOption.ID);
				this.MaterialRequiredList = items?.ToAutoMap<List<MaterialsRequired>>()?.OrderBy(x => x.LineCounter)?.ToObservableCollection();
			}
		}
		private void CreateEstimateOption(int optionNo)
		{
			FSMobileApp.Models.Estimate.EstimateOption estimateOption = new FSMobileApp.Models.Estimate.EstimateOption();
			estimateOption.ID = System.Guid.NewGuid();
			estimateOption.EstimateID = this.Estimate?.ID ?? System.Guid.Empty;
			estimateOption.Name = "Option " + optionNo;
			estimateOption.Description = "abcd";
			estimateOption.CreatedDate = System.DateTime.Now;
			estimateOption.ModifyDate = System.DateTime.Now;
			// The Options list is replaced, so this new option is the only one on the estimate
			// afterwards.
			this.Estimate.Options = new List<FSMobileApp.Models.Estimate.EstimateOption>();
			this.Estimate?.Options?.Add(estimateOption);
		}
		private void UpdateRequiredQtyOfMaterials(WorkTicketItem arg)
		{
			int maxValue = 9999;
			// Material lines are skipped, because only parent items drive required quantities.
			if (arg != null && arg?.ItemType != (int)TicketItemTypes.Material && this.MaterialRequiredList?.Count > 0)
			{
				// A material belongs to an item only when both the parent ID and the parent line
				// counter match. The same item on two lines therefore scales its own materials
				// separately.
				var materialItemAssociates = this.MaterialRequiredList?.Where(x => x?.ParentPriceBookItemID == arg?.ID && arg?.LineCounter == Convert.ToInt32(x?.ParentLineCounter))?.ToList();
				for (int i = 0; i < materialItemAssociates?.Count; i++)
				{
					if (arg?.ItemType == (int)TicketItemTypes.Service)
					{
						if (materialItemAssociates[i]?.InitialRequired != 0)
						{
							// Service items multiply the per-unit requirement, capped at 9999. For
							// example, InitialRequired 3 and Quantity 4 give 12, while 2 and 6000
							// give 9999. An InitialRequired of 0 leaves Required untouched.
							if (materialItemAssociates[i]?.InitialRequired * arg.Quantity > maxValue)
							{
								materialItemAssociates[i].Required = maxValue;
							}
							else
							{
								materialItemAssociates[i].Required = Convert.ToDecimal(materialItemAssociates[i]?.InitialRequired * arg.Quantity);
							}
						}
					}
					else if (arg?.ItemType == (int)TicketItemTypes.Kit)
					{
						// Kit items set Required to the kit quantity itself, with no multiplier
						// and no cap.
						materialItemAssociates[i].Required = Convert.ToDecimal(arg?.Quantity);
					}
				}
			}
		}
		public async Task PriceOverride(Guid workTicketItemID)
		{
			// The flag is set before the agreement lookup and stays set even when no agreement is
			// found.
			setPriceOverrideBoolToWorkTicketItem(workTicketItemID, true);
			var serviceAgreement = await GetServiceAgreementFromWorkTicketItemId(workTicketItemID: workTicketItemID);
			if (serviceAgreement != null)
			{
				await Base.Utility.ApplyPriceOverride(WorkTicketItems?.ToList(), serviceAgreement);
				SetPriceOverrideID(workTicketItemID);
			}
		}
		public async Task RemovePriceOverride()
		{
			var alreadyPriceOverrideModel = this.WorkTicketItems?.FirstOrDefault(x => x.IsUsedToOverridePrice == true);
			if (alreadyPriceOverrideModel != null)
			{
				setPriceOverrideBoolToWorkTicketItem(alreadyPriceOverrideModel.ID, false);
				var serviceAgreement = await GetServiceAgreementFromWorkTicketItemId(workTicketItemID: alreadyPriceOverrideModel.ID);
				var activeServiceAgreement = this.ActiveServiceAgreements?.FirstOrDefault(x => x.ServiceAgreementItemID == serviceAgreement.ServiceAgreementItemID);
				if (activeServiceAgreement != null)
				{
					this.ActiveServiceAgreements?.Remove(activeServiceAgreement);
				}
				// Prices are reapplied with no agreement after the override flag is cleared and
				// the agreement is dropped from the active list.
				await Base.Utility.ApplyPriceOverride(WorkTicketItems?.ToList(), null);
				SetPriceOverrideID(alreadyPriceOverrideModel.ID);
			}
		}
		private void setPriceOverrideBoolToWorkTicketItem(Guid workTicketItemID, bool isPriceOverride)
		{
			var workTicketItem = this.WorkTicketItems?.FirstOrDefault(x => x.ID == workTicketItemID);
			if (workTicketItem != null)
			{
				workTicketItem.IsUsedToOverridePrice = isPriceOverride;
			}
		}
		private async Task AddPriceOverrideAgreementToList()
		{
			var alreadyPriceOverrideModel = this.WorkTicketItems?.FirstOrDefault(x => x.IsUsedToOverridePrice == true);
			var priceOverrideAgreement = await GetServiceAgreementFromWorkTicketItemId(alreadyPriceOverrideModel.ID);
			if (priceOverrideAgreement != null)
			{
				//dont duplicate when same service agreement is already added
				if (ActiveServiceAgreements?.FirstOrDefault(x => x.ServiceAgreementItemID == priceOverrideAgreement.ServiceAgreementItemID) == null)
				{
					priceOverrideAgreement.IsPriceOverride = true;
					ActiveServiceAgreements.Add(priceOverrideAgreement);
				}
			}
		}
		private void SetPriceOverrideID(Guid workTicketID)
		{
			// IsPriceOverride becomes true only if this item is a ServiceAgreement-type item that
			// is still flagged. Setting it true also adds the agreement to the active list.
			IsPriceOverride = this.WorkTicketItems?.Where(x => x.ID == workTicketID && x.ItemType == (int)TicketItemTypes.ServiceAgreement)?.Any(x => x.IsUsedToOverridePrice == true) == true;
			SetPriceOverrideTextVisiblity();
		}
		private void SetPriceOverrideTextVisiblity()
		{
			// The text is visible whenever any item, of any type, is flagged as a price override.
			IsPriceOverrideTextVisibility = this.WorkTicketItems?.Any(x => x.IsUsedToOverridePrice == true) == true;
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
	}
}
