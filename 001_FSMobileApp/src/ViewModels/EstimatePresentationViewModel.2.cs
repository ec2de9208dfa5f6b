using FSMobileApp.Extension;
using FSMobileApp.Facades;
using FSMobileApp.Models;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Pages.Estimate;
using FSMobileApp.Pages.WorkOrder;
using FSMobileApp.Services.Ticket;
using FSMobileApp.Services.WorkTicket;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Models;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static FSMobileApp.ViewModels.Base.ConstantVariables;
using PriceBook = FSMobileApp.Models.PriceBook;
using WorkItemType = FSMobileApp.Models.Ticket.WorkItemType;

namespace FSMobileApp.ViewModels
{
	public partial class EstimatePresentationViewModel : ViewModelBase
	{
		/// <summary>
		/// This one flag drives the popup used for the dispatch comment, external note and
		/// description.
		/// </summary>
		public bool ShowTextEditPopUp
		{
			get => showTextEditPopUp;
			set
			{
				showTextEditPopUp = value;
				RaisePropertyChanged(() => ShowTextEditPopUp);
			}
		}

		public bool IsCopyAllChecked
		{
			get => isCopyAllChecked;
			set
			{
				isCopyAllChecked = value;
				RaisePropertyChanged(() => IsCopyAllChecked);
			}
		}

		public bool IsCopyNoneChecked
		{
			get => isCopyNoneChecked;
			set
			{
				isCopyNoneChecked = value;
				RaisePropertyChanged(() => IsCopyNoneChecked);
			}
		}

		public ObservableCollection<PriorityLookup> PriorityLookups
		{
			get => priority;
			set
			{
				priority = value;
				RaisePropertyChanged(() => PriorityLookups);
			}
		}

		public PriorityLookup SelectedPriority
		{
			get => selectedPriority;
			set
			{
				selectedPriority = value;
				RaisePropertyChanged(() => SelectedPriority);
			}
		}

		public ObservableCollection<Departments> Departments
		{
			get => departments;
			set
			{
				departments = value;
				RaisePropertyChanged(() => Departments);
			}
		}
		public Departments SelectedDepartment
		{
			get => selectedDepartment;
			set
			{
				selectedDepartment = value;
				RaisePropertyChanged(() => SelectedDepartment);
			}
		}

		public ObservableCollection<EstimateServiceType> EstimateServiceTypes
		{
			get => estimateServiceTypes;
			set
			{
				estimateServiceTypes = value;
				RaisePropertyChanged(() => EstimateServiceTypes);
			}
		}

		public EstimateServiceType SelectedEstimateServiceType
		{
			get => selectedEstimateServiceType;
			set
			{
				selectedEstimateServiceType = value;
				RaisePropertyChanged(() => SelectedEstimateServiceType);
			}
		}

		public ObservableCollection<PromisedTimeType> PromisedTimeTypes
		{
			get => promisedTimeTypes;
			set
			{
				promisedTimeTypes = value;
				RaisePropertyChanged(() => PromisedTimeTypes);
			}
		}

		public PromisedTimeType SelectedPromisedTimeType
		{
			get => selectedPromisedTimeType;
			set
			{
				selectedPromisedTimeType = value;
				RaisePropertyChanged(() => SelectedPromisedTimeType);
			}
		}

		public ICommand ExternalNoteEditCommand
		{
			get => new Command(() => ExternalNoteTapped());
		}

		public ICommand DescriptionEditCommand
		{
			get => new Command(() => DescriptionTapped());
		}
		public ICommand DispatchEditCommand
		{
			get => new Command(() => DispatchEditTapped());
		}

		public ICommand ConvertToWorkOrderCommand
		{
			get => new Command(async () => await ConvertToWorkOrder());
		}

		public ICommand MergeToWorkOrderCommand
		{
			get => new Command(async () => await MergeToExistingWorkOrder());
		}

		public ICommand RadioCopyAllCheckedCommand
		{
			get => new Command(() => RadioCopyAllCheckedClicked());
		}

		public ICommand RadioCopyNoneCheckedCommand
		{
			get => new Command(() => RadioCopyNoneCheckedClicked());
		}

		void DispatchEditTapped()
		{
			// The dispatch comment is editable. The external note and description popups open
			// read-only.
			PopupLongText = "";
			ShowTextEditPopUp = true;
			PopupTitle = AppResources.DispatchCommentStaticLabel;
			PopupLongText = DispatchComment;
			IsTextEditorEnabled = true;
		}

		void ExternalNoteTapped()
		{
			PopupLongText = "";
			ShowTextEditPopUp = true;
			PopupTitle = AppResources.MBEstimateExternalNote;
			PopupLongText = Estimate != null ? Estimate.ExternalNote : null;
			IsTextEditorEnabled = false;
		}

		void DescriptionTapped()
		{
			IsAttachmentDescriptionEdit = false;
			PopupLongText = "";
			ShowTextEditPopUp = true;
			PopupTitle = AppResources.MBEstimateDescription;
			PopupLongText = Estimate != null ? Estimate.Description : null;
			IsTextEditorEnabled = false;
		}

		/// <summary>
		/// Selecting Copy All clears Copy None, and the Copy None handler does the reverse.
		/// </summary>
		void RadioCopyAllCheckedClicked()
		{
			IsCopyAllChecked = true;
			IsCopyNoneChecked = false;
		}

		void RadioCopyNoneCheckedClicked()
		{
			IsCopyNoneChecked = true;
			IsCopyAllChecked = false;
		}

		/// <summary>
		/// Each call passes at most one price book item. Labor items produce empty lists, but the
		/// lookup is still called for them.
		/// </summary>
		async Task GetAssociatedMaterialItemsforPriceBookItems()
		{
			for (var i = 0; i < WorkTicketItems.Count; i++)
			{
				List<Guid?> pricebookItemIds = new List<Guid?>();
				List<Guid?> workOrderItemIds = new List<Guid?>();
				var item = WorkTicketItems[i];
				if (item.ItemType != Convert.ToInt16(ConstantVariables.PriceBookItemType.LaborItem))
				{
					pricebookItemIds.Add(item.PriceBookItemID);
					workOrderItemIds.Add(item.ID);
				}
				// Multi support is enabled only when there are more than 99 items.
				var supportsMulti = WorkTicketItems?.Count > 99;
				await FindMaterialItemAssociates(pricebookItemIds, workOrderItemIds, supportsMulti);
			}
		}

		async Task CheckMaterialAssociateValidations(List<WorkTicketItem> workOrderItems)
		{
			List<Guid?> pricebookItemIds = new List<Guid?>();
			workOrderItems?.ForEach(x => pricebookItemIds.Add(x.PriceBookItemID));
			Tuple<List<MaterialItemModel>, string, string> materialItems =
				await DataManager.Instance.MaterialItemService.GetMaterialItemsAssociatedWithPricebookItems(
				   ConfigurationService.UserInfo.SelectedLocation.ID, pricebookItemIds);

			// Alerts are shown only when items were given, although the lookup runs regardless.
			if (workOrderItems?.Count() > 0)
			{
				// Item2 fills the no-associated-material message and Item3 fills the
				// unassigned-bin message. When both are present they are joined into one alert,
				// separated by a blank line.
				if (!string.IsNullOrEmpty(materialItems.Item3) && !string.IsNullOrEmpty(materialItems.Item2))
				{
					string message = string.Format(AppResources.NoMaterialItemAssociated, materialItems.Item2, ConfigurationService.UserInfo.SelectedLocation.Name)
						+ "\n" + " " + "\n" + string.Format(AppResources.NotAssignedBinFromService, ConfigurationService?.UserInfo?.SelectedLocation?.Name, materialItems.Item3);
					await DialogService?.ShowAlertAsync(message, "", AppResources.OkButtonTitle);
				}
				else if (!string.IsNullOrEmpty(materialItems.Item3))
				{
					await DialogService?.ShowAlertAsync(string.Format(AppResources.NotAssignedBinFromService, ConfigurationService?.UserInfo?.SelectedLocation?.Name, materialItems.Item3), "", AppResources.OkButtonTitle);
				}
				else if (!string.IsNullOrEmpty(materialItems.Item2))
				{
					string message = string.Format(AppResources.NoMaterialItemAssociated, materialItems.Item2, ConfigurationService.UserInfo.SelectedLocation.Name);
					await DialogService?.ShowAlertAsync(message, "", AppResources.OkButtonTitle);
				}
			}
		}

		/// <summary>
		/// Merges the selected estimate option into the current work order. Every refusal after the
		/// options check clears both options and IsBusy, and nothing is saved in that case.
		/// </summary>
		async Task MergeToExistingWorkOrder()
		{
			// One of the two copy options must be chosen. The radio handlers keep them mutually
			// exclusive.
			if (!IsCopyAllChecked && !IsCopyNoneChecked)
			{
				await DialogService.ShowAlertAsync("Please Select the options", "", AppResources.OkButtonTitle);
				mergeTaps = 0;
				return;
			}
			HideConvertPopUpForMerge();
			IsBusy = true;
			await GetCalculationsInTotalTab();
			var currentWorkOrderData = (await ((Repository<EvleLio.Entity.FS.WorkTicket>)DataManager.Instance.WorkTicketService).GetWithChildren(TicketId, 1)).ToAutoMap<Ticket>();
			// The payment and its paid details are made non-null because the total calculations
			// below read them.
			currentWorkOrderData.Payment = currentWorkOrderData.Payment ?? new Payment();
			if (currentWorkOrderData.Payment.PaidDetails == null)
				currentWorkOrderData.Payment.PaidDetails = new ObservableCollection<PaidDetail>();
			// If either side has no discount, the estimate's discount is taken when present,
			// otherwise the work order's is kept. For example, if the work order has none and the
			// estimate has D1, the result is D1. If both have discounts with different IDs, the
			// merge is refused.
			if (currentWorkOrderData?.Discount == null || SelectedEstimateOption?.Discount == null)
				currentWorkOrderData.Discount = SelectedEstimateOption?.Discount ?? currentWorkOrderData.Discount;
			else if (currentWorkOrderData?.Discount?.ID != SelectedEstimateOption?.Discount?.ID)
			{
				await DialogService.ShowAlertAsync(AppResources.CanNotMergeToEstimateDiscountError, "", AppResources.OkButtonTitle);
				mergeTaps = 0;
				IsCopyAllChecked = false;
				IsCopyNoneChecked = false;
				IsBusy = false;
				return;
			}
			// A tax group mismatch only warns. The merge continues if the user answers Yes.
			if (currentWorkOrderData?.Payment?.TaxGroupID != Estimate.Payment.TaxGroupID)
			{
				if (!await DialogService?.ShowOptionsAlertAsync(AppResources.CanMergeToWorkOrderTaxWarning, "", AppResources.Yes, AppResources.No))
				{
					mergeTaps = 0;
					IsCopyAllChecked = false;
					IsCopyNoneChecked = false;
					IsBusy = false;
					return;
				}
			}
			// The material checks only show alerts and never stop the merge.
			await GetAssociatedMaterialItemsforPriceBookItems();
			await CheckMaterialAssociateValidations(WorkTicketItems?.ToList());
			var workItems = await WorkOrderItemsList();
			// A service agreement failure aborts before the estimate status is changed.
			var serviceAgreementCheck = await ServiceAgreementValidations(workItems);
			if (!serviceAgreementCheck)
			{
				mergeTaps = 0;
				IsCopyAllChecked = false;
				IsCopyNoneChecked = false;
				IsBusy = false;
				return;
			}
			// The previous status is kept so it can be restored if saving the work order fails.
			var previousStatus = Estimate?.Status;
			var previousStatusID = Estimate?.StatusID;
			var savedEstimate = await EstimateStatusChangeToConverted(previousStatus, previousStatusID, currentWorkOrderData);
			if (savedEstimate != null)
			{
				await UpdateStatusIds();
				var workOrderItems = EstimateItemMergedWorkOrder(savedEstimate, workItems);
				var workOrderMaterialItems = await MaterialRequiredItems();
				List<FileData> fileData = new List<FileData>();
				var attachments = await DataManager.Instance.WorkTicketService.GetWorkTicketAttachmentsByTicketID(TicketId);
				if (attachments?.Count > 0)
					fileData = attachments.ToAutoMap<List<FileData>>();
				// Existing work order attachments are always kept. Estimate attachments are added
				// only with Copy All.
				if (IsCopyAllChecked)
					fileData = WorkOrderAttachments(fileData);
				await WorkOrderTotalCalculations(workOrderItems, currentWorkOrderData);
				var dBworkTicket = await currentWorkOrderData.ToDBWorkTicket(workOrderItems.ToList(), workOrderMaterialItems.ToList(), fileData, SelectedEstimateOption?.ID);
				if (dBworkTicket != null)
				{
					if (Utility.IsInternetConnected())
					{
						var workOrderSyncResult =
							await workTicketService.PutSubWorkTicketAsync(dBworkTicket, ConstantVariables.OperationType.Save, 0, false);

						// IsBusy is cleared only when the sync reports success. The returned
						// ticket replaces the local one, so a null result leads to the failure
						// branch.
						if (workOrderSyncResult.Item2)
							IsBusy = false;
						dBworkTicket = workOrderSyncResult.Item1;
					}
					else
					{
						// When offline, the save is queued and the locally built ticket is kept.
						await workTicketService.SaveOfflineTransactions(dBworkTicket.ID, ConstantVariables.OperationType.Save, 0, false, null);
					}
					if (dBworkTicket != null)
					{
						try
						{
							await DataManager.Instance.WorkTicketService.UpdateWorkTicketByEntity(dBworkTicket, WorkOrderSubEntity.WorkTicket_ALL);
							await DataManager.Instance.WorkTicketService.UpdateWorkTicketByEntity(dBworkTicket, WorkOrderSubEntity.WorkTicketAttachment_ALL);
							await DataManager.Instance.WorkTicketService.UpdateWorkTicketByEntity(dBworkTicket, WorkOrderSubEntity.MaterialsRequired_ALL);
						}
						catch (Exception ex)
						{
							// A local write failure is treated like a failed sync, so the estimate
							// status is rolled back below.
							dBworkTicket = null;
							LoggerService.Info("WORK ORDER:SaveClicked:Local Database >> " + ex.Message, null, 2131, "MergeToExistingWorkOrder");
							LoggerService.ACTrackError(ex, new Dictionary<String, String> { { "Method", "WorkOrderDetailsViewModel >> Save" } });
						}
					}
					if (dBworkTicket != null)
					{
						DialogService.ShowToast(string.Format(AppResources.ExistingWorkOrderSucessToast, dBworkTicket.TicketNumber), 1500);
						await NavigationService.NavigateToAsyncWithoutSave<CustomerInfoViewModel>(WorkOrder);
						await NavigationService.RemoveLastFromBackStackAsync();
					}
					else
					{
						Estimate.StatusID = previousStatusID;
						Estimate.Status = previousStatus;
						await DialogService.ShowAlertAsync(AppResources.ConvertWorkOrderFailed, "", AppResources.OkButtonTitle);
						await NavigationService.NavigateToAsyncWithoutSave<DashboardViewModel>(true);
						await NavigationService.RemoveLastFromBackStackAsync();
					}
				}
			}
			IsBusy = false;
		}

		async Task<ObservableCollection<WorkTicketItem>> WorkOrderItemsList()
		{
			ObservableCollection<WorkTicketItem> workOrderItems = new ObservableCollection<WorkTicketItem>();
			var workTicketPriceBookItems = await DataManager.Instance.WorkTicketService.GetWorkTicketPriceBookItemByTicketID(TicketId);

			// Existing items are ordered by LineCounter so that new lines continue after the
			// highest one.
			workOrderItems = workTicketPriceBookItems != null ?
				workTicketPriceBookItems.ToAutoMap<List<WorkTicketItem>>().OrderBy(x => x.LineCounter).ToObservableCollection<WorkTicketItem>() : null;
			foreach (var item in workOrderItems)
			{
				// Misc items are always marked Completed before merging.
				if (item.ItemType == (int)WorkItemType.MiscItem)
				{
					item.WorkStatusName = "Completed";
					item.WorkStatusCode = GetStatus(item.WorkStatusName);
					item.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(item.WorkStatusName);
					item.StatusID = await DataManager.Instance.TicketItemService.GetStatusId();
				}
				item.ActualSellingPrice = item.CalculateSellingPrice();
			}
			return workOrderItems;
		}

		ObservableCollection<WorkTicketItem> EstimateItemMergedWorkOrder(EvleLio.Entity.FS.Estimate.Estimate savedEstimate, ObservableCollection<WorkTicketItem> workOrderItems)
		{
			int lineCounter = workOrderItems?.OrderByDescending(x => x.LineCounter)?.FirstOrDefault()?.LineCounter ?? 0;
			if (WorkTicketItems?.Count > 0)
			{
				for (var i = 0; i < WorkTicketItems?.Count; i++)
				{
					// The estimate's own item objects are renumbered in place and stamped with the
					// converted estimate's ID.
					WorkTicketItem groupItem = WorkTicketItems[i];
					groupItem.LineCounter = ++lineCounter;
					groupItem.ConvertedFromEstimateID = savedEstimate.ID;
					workOrderItems.Add(groupItem);
				}
			}
			return workOrderItems;
		}

		List<FileData> WorkOrderAttachments(List<FileData> fileData)
		{
			if (CommonAttachments.Count > 0)
			{
				for (var i = 0; i < CommonAttachments?.Count; i++)
				{
					EstimateAttachmentModel attachFile = CommonAttachments[i];
					// Price book attachments are skipped. Only the estimate's own files are
					// copied.
					if (!attachFile.IsPricebook)
					{
						var newItem = attachFile.ToAutoMap<FileData>();
						if (newItem != null)
						{
							// The new FilePath points at the original image path.
							newItem.FilePath = newItem.OriginalImageFilePath;
							fileData.Add(newItem);
						}
					}
				}
			}
			return fileData;
		}

		async Task WorkOrderTotalCalculations(ObservableCollection<WorkTicketItem> workOrderItems, Ticket currentWorkOrderData)
		{
			// The subtotal is computed before the performed calculations, and both run over the
			// merged list of existing and estimate items.
			await ticketService.GetSubTotalFromDB(currentWorkOrderData.Payment, currentWorkOrderData.Discount, workOrderItems.ToList());
			ticketService.PerformedCalculations(currentWorkOrderData.Payment, currentWorkOrderData.Discount, workOrderItems.ToList());
		}

		/// <summary>
		/// Work and status IDs are refreshed on the estimate items before they are merged into the
		/// work order.
		/// </summary>
		async Task UpdateStatusIds()
		{
			if (WorkTicketItems?.Count > 0)
			{
				WorkTicketItems.ForEach(async (obj) =>
				{
					// The work status is looked up only for items that have a status name.
					// StatusID is set for every item.
					if (!string.IsNullOrEmpty(obj.WorkStatusName))
					{
						obj.WorkStatusCode = GetStatus(obj.WorkStatusName);
						obj.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(obj.WorkStatusCode);
					}
					obj.StatusID = await DataManager.Instance.TicketItemService.GetStatusId();
				});
			}
		}
	}
}
