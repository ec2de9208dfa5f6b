using EvleLio.Utils;
using Plugin.Multilingual;
using System;
using AutoMapper;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using System.Linq;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Models.Estimate;
using System.Threading.Tasks;
using FSMobileApp.Models.POS;
using FSMobileApp.EventManagers;
using EvleLio.Enums;
using FSMobileApp.Models;
using FSMobileApp.Utils;
using System.ComponentModel.DataAnnotations;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Views.FS;
using FSMobileApp.Services.PurcharseOrder;
using System.Xml.Serialization;
using FSMobileApp.Models.Invoice;
using EvleLio.Entity.Common;
using FSMobileApp.Services.Estimate;
using Xamarin.Essentials;
using FSMobileApp.Extension;

namespace FSMobileApp.ViewModels
{
	public partial class EstimatePresentationViewModel : ViewModelBase
	{
		public async override Task OnNavigatedTo(object navigationData)
		{
			// Expected tuple: work order, estimate (null when creating a new one), editable flag,
			// redirect-to-dashboard flag, jobsite flag. Any other payload leaves the screen unset.
			var data = navigationData as Tuple<WorkOrder, Estimate, bool, bool, bool>;

			if (data != null)
			{
				TicketId = data.Item1.TicketID; // We need to keep ticket ID always in this screen
				ShouldRedirectToDashboard = data.Item4;
				IsJobsite = data.Item5;
				// Item5 -- for setting jobsite flag
				WorkOrder workOrderModel = data.Item1;
				WorkOrder = data.Item1;
				if (workOrderModel.WorkOrderType == WorkOrderType.Estimate)
				{
					var savedEstimate = await DataManager.Instance.EstimateService.GetWithChildren(workOrderModel.TicketID);
					WorkOrderData = savedEstimate?.ToAutoMap<Ticket>();
					WorkOrderData.WorkOrderType = WorkOrderType.Estimate;
				}
				else
				{
					WorkOrderData = (await DataManager.Instance.WorkTicketService.GetWithChildren(workOrderModel.TicketID))?.ToAutoMap<Ticket>();
					WorkOrderData.WorkOrderType = WorkOrderType.WorkOrder;
					IsMergeButtonVisible = true;
				}

				IsEditable = data.Item3;
				if (!IsEditable)
				{
					// In view mode, work orders go back to the estimates list and estimates go
					// back to customer info.
					BackTextViewMode = this.WorkOrderData.WorkOrderType != WorkOrderType.Estimate ? AppResources.MBEstimates : AppResources.CustomerInfo;
				}
				else
				{
					BackTextViewMode = AppResources.CancelNavTitle;
				}

				Mode = IsEditable ? WorkOrderMode.EstimateCreateOrEdit : WorkOrderMode.ViewOnly;

				IsNewEstimate = data.Item2 == null;
				Estimate = data.Item2?.ToAutoMap<Models.Estimate.Estimates>();

				if (Estimate != null)
				{
					// Splits the duration into text fields, e.g. 1:30 gives "1" and "30"; a null
					// duration gives empty strings.
					Estimate.HourDuration = Convert.ToString(Estimate?.Duration?.Hours);
					Estimate.MinuteDuration = Convert.ToString(Estimate?.Duration?.Minutes);
				}
				IsEstimateAppointment = Equals(Estimate?.UserAppointments?.FirstOrDefault()?.User?.ID, ConfigurationService?.UserInfo?.ID);
				
				IsEstimateApproved = string.Equals(Estimate?.Status, "Approved");
				IsEstimateDeclined = string.Equals(Estimate?.Status, "Declined");


				// Reads as (Options non-null and empty) or Options null, so an estimate always has
				// an option before GetEstimateOption looks it up below.
				if (Estimate?.Options != null && Estimate?.Options.Count() == 0 || Estimate?.Options == null)
				{
					CreateEstimateOption(optionNo);
				}
				NavTitle = IsNewEstimate ? AppResources.MBNewEstimate : Estimate?.EstimateNo;

				SelectedEstimateOption = GetEstimateOption(optionNo);
				// Each field stays editable only until the estimate has a value for it; a new
				// estimate (null) enables all four.
				IsPriorityEnabled = Estimate?.PriorityID == null;
				IsServiceTypeEnabled = Estimate?.ServiceTypeID == null;
				IsPromisedTimeEnabled = Estimate?.PromisedTime == null;
				IsDepartmentEnabled = Estimate?.DepartmentID == null;
				AlreadySaveSignatures();
				AddValidations();
				await PrefillEstimateDetailsTab();
				await GetOptionItems(optionNo);
				await GetActiveServiceAgreements(serviceAgreementService);
				await AttachmentsInitialize();
				var termsAndCondition = await DataManager.Instance.EstimateTermsAndConditionTrackerService.Get();
				// The warranty flag is only updated when a tracker ID is set and terms were
				// loaded.
				if (Estimate?.TermsAndConditionTrackerID != null && termsAndCondition != null && termsAndCondition.Count > 0)
				{
					IsWarrantyTermsExist = !string.IsNullOrEmpty(termsAndCondition?.FirstOrDefault(x => x.ID == Estimate.TermsAndConditionTrackerID)?.Content);
				}
				await GetCalculationsInTotalTab();
				CalculateTotalSavings();
			}
		}
	}
}
