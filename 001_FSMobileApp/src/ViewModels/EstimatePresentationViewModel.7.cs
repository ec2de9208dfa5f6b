using FSMobileApp.Core.Utils;
using FSMobileApp.CustomPackage.AutoMapper;
using FSMobileApp.Extension;
using FSMobileApp.Models;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using EvleLio.DatabaseService.FS.Estimate;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Mapper;
using EvleLio.RSSMessageHandler;
using EvleLio.Utils;
using Plugin.Media.Abstractions;
using Plugin.SimpleAudioPlayer;
using Syncfusion.SfPdfViewer.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static FSMobileApp.ViewModels.Base.ConstantVariables;

namespace FSMobileApp.ViewModels
{
    public partial class EstimatePresentationViewModel : ViewModelBase
    {
      
        #region Button Clicked

        /// <summary>
        /// Approves the estimate once it is Open or Submitted and the customer signature validates.
        /// It saves online or queues offline, then refreshes the local lite record and notifies
        /// other screens.
        /// </summary>
        private async Task ApprovedClicked()
        {
            // Guard against repeated taps while an approval is running; every early return resets
            // the counter so the button works again.
            if (approveTaps != 0)
                return;
            approveTaps++;

            LoggerService.ACTrackEvent("EstimatePresentation_View", "Approve Estimate");
            if (Estimate != null)
            {
                List<string> lstAllowedStatus = new List<string> { "Open", "Submitted" };
                // Joined only for the alert text, e.g. "Open,Submitted".
                string requiredStatus = string.Join(",", lstAllowedStatus.ToArray());
                if (!lstAllowedStatus.Contains(Estimate?.Status))
                {
                    approveTaps = 0;
                    await DialogService.ShowAlertAsync(string.Format(AppResources.EstimateStatusValidationFailed, Estimate?.Status, "Approved", requiredStatus), "", AppResources.OkButtonTitle);
                    return;
                }

                if (!CustSignature.Validate())
                {
                    approveTaps = 0;
                    await DialogService.ShowAlertAsync(AppResources.EstimateSignatureRequiredError, "", AppResources.OkButtonTitle);
                    return;
                }
                else
                {
                    IsBusy = true;
                    string previousStatus = Estimate?.Status;
                    Guid? previousStatusId = Estimate?.StatusID;
                    // If the lookup returns null, StatusID becomes null and Status becomes empty.
                    var res = await DataManager.Instance.EstimateService.GetEstimateStatus("Approved");
                    Estimate.StatusID = res?.ID;
                    Estimate.Status = res?.Code ?? string.Empty;
                    var estimateTask = this.estimate?.ToDBEstimate(WorkTicketItems?.ToList(), Estimate?.Options, CommonAttachments?.ToList(), MaterialRequiredList?.ToList());
                    var savedEstimate = await estimateTask;

                    string getErrorOccured = null;
                    if (FSMobileApp.ViewModels.Base.Utility.IsInternetConnected())
                    {
                        var estimateResponse = await estimateService?.SaveEstimateOnServer(savedEstimate);
                        // On a server failure Item1 is null, which sends the flow to the rollback
                        // branch below; Item2 carries the server error text.
                        savedEstimate = estimateResponse?.Item1;
                        getErrorOccured = estimateResponse?.Item2;
                    }
                    else
                    {
                        //saving offline transaction
                        await estimateService?.SaveOfflineTransactions(WorkOrderData.ID, OperationType.EditEstimate,savedEstimate.ID, savedEstimate?.UserAppointmentId);
                    }
                    // Offline, savedEstimate is still the local copy, so the queued save also
                    // counts as success here.
                    if (savedEstimate != null)
                    {
                        Estimate = savedEstimate.ToAutoMap<Models.Estimate.Estimates>();
                        // The status is set again from the lookup result after the mapping.
                        if (Estimate != null)
                            Estimate.Status = res?.Code;
                        DialogService.ShowToast(AppResources.EstimateApproveSuccess,1500, false);

                        // Update estimate lite with new estimate in local DB
                        EstimateLite est = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == savedEstimate.ID);
                        // Keeps the assigned user and the created-this-session flag from the
                        // existing lite record, defaulting to false when none exists.
                        EstimateLite estimateLite = estimateService?.ConvertToEstimateLite(savedEstimate, ConfigurationService.UserInfo.ID, savedEstimate.OriginWorkTicketID, est?.AssignedUserID, est?.IsCreatedByTechInCurrentSession ?? false);
                        try
                        {
                            // The status code is read again from the saved StatusID so the lite
                            // record matches what was saved.
                            savedEstimate.Status = await estimateService?.GetEstimateStatusCode(savedEstimate.StatusID);
                            estimateLite.StatusCode = savedEstimate.Status;

                            estimateLite.UserAppointmentStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.Status;
                            estimateLite.UserAppointmentSubStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.SubStatus;
                            
                            await DataManager.Instance.EstimateLiteService.SaveEstimateLite(estimateLite, WorkOrderData.JobSite.ID);
                            await DataManager.Instance.EstimateService.Save(new List<Estimate> { savedEstimate }, false);
                            IsEstimateApproved = true;
                            SignatureExist = true;
                            // The last tuple item is the job site ID for job-site estimates and
                            // the ticket ID otherwise.
                            MessagingCenter.Send(this, "UpdateEstimates", new Tuple<FSMobileApp.Models.Ticket.WorkOrder, bool, bool, Guid>(ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, IsJobsite, IsJobsite ? WorkOrderData.JobSite.ID : TicketId));
                        }
                        catch (Exception ex)
                        {
                            savedEstimate = null;
                            Common.PrintMessage("ESTIMATE PRESENT:APPROVEDClicked:Local Database >> " + ex.Message);
                            LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "Estimate Present:ApprovedClicked:Local Database" } });
                        }

                    }
                    else
                    {
                        // Restore the status captured before approval so the screen does not show
                        // Approved after a failed save.
                        Estimate.StatusID = previousStatusId;
                        Estimate.Status = previousStatus;
                        if (getErrorOccured != null && getErrorOccured.Contains("Estimate is already converted to a workorder, please refresh the data and try again"))
                        {
                            await DialogService.ShowAlertAsync(getErrorOccured, "", AppResources.OkButtonTitle);
                            // Navigate to the dashboard, then drop the last back-stack entry.
                            await NavigationService?.NavigateToAsyncWithoutSave<DashboardViewModel>(true);
                            await NavigationService?.RemoveLastFromBackStackAsync();
                        }
                        else
                        {
                            await DialogService.ShowAlertAsync(AppResources.EstimateApproveFail, "", AppResources.OkButtonTitle);
                        }
                    }
                }
            }
            // Reached on success and on save failure; early returns reset the guard themselves.
            approveTaps = 0;
            IsBusy = false;
        }
        #endregion
    }
}
