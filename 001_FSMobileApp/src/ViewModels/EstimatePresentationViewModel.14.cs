using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FSMobileApp.Extension;
using FSMobileApp.Models;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.Material;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Sync.FS;
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Configuration;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Macros;
using EvleLio.Models;
using EvleLio.Utils;
using Xamarin.Forms;

namespace FSMobileApp.ViewModels;
public partial class EstimatePresentationViewModel : ViewModelBase
{
	private async Task<ObservableCollection<MaterialsRequired>> LoadMaterialsRequired()
	{
		ObservableCollection<MaterialsRequired> materialRequiredList = new ObservableCollection<MaterialsRequired>();
		Tuple<List<WorkTicketMaterialItemModel>, string, string> tuple = await DataManager.Instance.WorkTicketService.GetWorkTicketMaterialItemByTicketID(TicketId);
		if (tuple != null && tuple.Item1?.Count > 0)
		{
			// Items with a negative Required quantity are dropped before mapping.
			tuple.Item1?.RemoveAll((WorkTicketMaterialItemModel x) => x.Required < 0m);
			materialRequiredList = tuple?.Item1?.ToAutoMap<List<MaterialsRequired>>().ToObservableCollection<MaterialsRequired>();
		}
		// On-screen items are renumbered to continue after the highest loaded LineCounter and
		// appended. For example, a loaded max of 5 makes two screen items 6 and 7; with nothing
		// loaded they become 1 and 2.
		if (MaterialRequiredList.Count > 0)
		{
			int num = materialRequiredList?.OrderByDescending((MaterialsRequired x) => x.LineCounter).FirstOrDefault()?.LineCounter ?? 0;
			for (int i = 0; i < (MaterialRequiredList?.Count ?? 0); i++)
			{
				MaterialsRequired materialsRequired = MaterialRequiredList[i];
				int num2 = num + 1;
				num = num2;
				materialsRequired.LineCounter = num2;
				materialRequiredList.Add(materialsRequired);
			}
		}
		return materialRequiredList;
	}

	private async Task<Estimate> SaveEstimateInLocalDb(Ticket currentWorkOrderData, Guid? previousStatusID, string previousStatus)
	{
		Estimate savedEstimate = null;
		// The estimate is marked Converted before the stored copy is built so that copy carries
		// the status. The failure branch below restores the previous values.
		CodeTypeSystem estimateStatus = await DataManager.Instance.EstimateService.GetEstimateStatus("Converted");
		Estimate.StatusID = estimateStatus?.ID;
		Estimate.Status = estimateStatus?.Code ?? string.Empty;
		List<WorkTicketItem> workTicketItemList = WorkTicketItems?.ToList();
		List<EstimateOption> options = Estimate.Options;
		List<EstimateAttachmentModel> commonAttachementsList = CommonAttachments?.ToList();
		List<MaterialsRequired> materialRequiredsList = MaterialRequiredList?.ToList();
		savedEstimate = await Estimate.ToDBEstimate(workTicketItemList, options, commonAttachementsList, materialRequiredsList);
		savedEstimate.MergedIntoWorkTicketId = currentWorkOrderData?.ID;
		if (Utility.IsInternetConnected())
		{
			Tuple<Estimate, string> tuple = await (estimateService?.SaveEstimateOnServer(savedEstimate));
			if (tuple != null && tuple.Item1 != null)
			{
				// Keeps the locally computed Total in place of the value returned by the server.
				tuple.Item1.Total = savedEstimate.Total;
				savedEstimate = tuple?.Item1;
			}
		}
		else
		{
			// When offline, the local copy is kept and the change is queued as an EditEstimate
			// transaction.
			await estimateService?.SaveOfflineTransactions(WorkOrderData.ID, ConstantVariables.OperationType.EditEstimate, savedEstimate.ID, savedEstimate.UserAppointmentId);
		}
		if (savedEstimate != null)
		{
			Estimate = savedEstimate?.ToAutoMap<Estimates>();
			// Reuses the existing lite record's assigned user and session flag, if one exists.
			EstimateLite estimateLite = await DataManager.Instance.EstimateLiteService.Get((EstimateLite x) => x.EstimateID == savedEstimate.ID, 1);
			EstimateLite estimateLite2 = estimateService?.ConvertToEstimateLite(savedEstimate, ConfigurationService.UserInfo.ID, savedEstimate.OriginWorkTicketID, estimateLite?.AssignedUserID, estimateLite?.IsCreatedByTechInCurrentSession ?? false);
			try
			{
				estimateLite2.StatusCode = savedEstimate.Status;
				estimateLite2.UserAppointmentStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.Status;
				estimateLite2.UserAppointmentSubStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.SubStatus;
				await DataManager.Instance.EstimateLiteService.SaveEstimateLite(estimateLite2, WorkOrderData.JobSite.ID);
				await DataManager.Instance.EstimateService.Save(new List<Estimate> { savedEstimate });
			}
			catch (Exception ex)
			{
				// A local store failure returns null without the alert and navigation below.
				savedEstimate = null;
				Common.PrintMessage("ESTIMATE PRESENT:ConvertClicked:Local Database >> " + ex.Message);
				base.LoggerService.ACTrackError(ex, new Dictionary<string, string>
				{
					{ "Method", "Estimate Present:ConvertToWorkOrderClicked:Local Database" }
				});
			}
		}
		else
		{
			Estimate.StatusID = previousStatusID;
			Estimate.Status = previousStatus;
			await base.DialogService.ShowAlertAsync(AppResources.ConvertWorkOrderFailed, "", AppResources.OkButtonTitle);
			// Leaves for the dashboard, then trims the back stack.
			await base.NavigationService.NavigateToAsyncWithoutSave<DashboardViewModel>(true);
			await base.NavigationService.RemoveLastFromBackStackAsync();
		}
		return savedEstimate;
	}
}
