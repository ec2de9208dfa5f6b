using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using Xamarin.Forms;
using FSMobileApp.Extension;
using FSMobileApp.Views;
using FSMobileApp.Repository;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Models.LocalData;
using System.Security.Cryptography;
using FSMobileApp.Models.Pdf;
using EvleLio.Entity.FS.Pdf;
using EvleLio.Utils.DeviceInfo;
using EvleLio.DatabaseService.FS;
using EvleLio.DatabaseService.FS.Common;

namespace FSMobileApp.ViewModels
{
    public partial class EstimatePresentationViewModel : ViewModelBase
    {
        int declineTaps = 0;
        public async Task DeclineEventAsync()
        {
            // Only the first tap runs. Taps made while a decline is in progress return here until
            // the counter is reset.
            if (declineTaps == 0)
            { declineTaps = declineTaps + 1;
            }
            else
            { return;
            }

            this.LoggerService.ACTrackEvent("EstimatePresentation_View", "Decline Estimate", null);


            string statusData = Estimate?.Status;
            var validEstimateStatus = new List<string>
            {
                "Open",
                "Submitted",
                "Expired"
            };
            var statusNames = string.Join(",",validEstimateStatus.ToArray());
            // Only Open, Submitted and Expired estimates may be declined. A null estimate or
            // status also fails this check, and the alert lists the allowed values joined as
            // "Open,Submitted,Expired".
            if (!validEstimateStatus.Contains((Estimate?.Status)))
            {
                // Reset so the user can tap again after dismissing the alert.
                declineTaps = 0;
                await DialogService.ShowAlertAsync(string.Format(AppResources.EstimateStatusValidationFailed, Estimate?.Status, "Declined", statusNames), "", AppResources.OkButtonTitle);
                return;
            }

            IsBusy = true;

            // Keep the prior status ID and code so they can be restored if saving fails.
            Guid? statusGUID = Estimate?.StatusID;
            var declinestatusData = await DataManager.Instance.EstimateService.GetEstimateStatus("Declined");
            // Set the Declined status before conversion so the saved record carries it.
            Estimate.StatusID = declinestatusData?.ID;
            Estimate.Status = declinestatusData?.Code ?? string.Empty;

            Estimate savedEstimate = await (estimate?.ToDBEstimate(WorkTicketItems?.ToList(), Estimate?.Options,CommonAttachments?.ToList(), MaterialRequiredList?.ToList()));

            if (Utility.IsInternetConnected() == true)
            {
                // Item1 is the estimate returned by the server. A null result leads to the restore
                // branch below.
                savedEstimate = (await estimateService?.SaveEstimateOnServer(savedEstimate))?.Item1;
            }
            else
            {
                // When offline, the estimate counts as declined once the edit is queued for later
                // sync.
                IsEstimateDeclined = true;
                await (estimateService?.SaveOfflineTransactions(WorkOrderData.ID, ConstantVariables.OperationType.EditEstimate, savedEstimate.ID, savedEstimate?.UserAppointmentId));

            }

            if (savedEstimate != null)
            {
                Estimate = savedEstimate.ToAutoMap<FSMobileApp.Models.Estimate.Estimates>();
                if (Estimate != null)
                {
                    // Reapply the Declined code after mapping the saved record back onto the
                    // estimate.
                    Estimate.Status = declinestatusData?.Code;
                }

                DialogService.ShowToast(AppResources.EstimateDeclineSuccess, 1500);
                var estimateLiteAssignedTechId = (await DataManager.Instance.EstimateLiteService.Get(r => r.EstimateID == savedEstimate.ID));
                var estimateLite = estimateService?.ConvertToEstimateLite(savedEstimate, ConfigurationService.UserInfo.ID, savedEstimate.OriginWorkTicketID, estimateLiteAssignedTechId?.AssignedUserID, estimateLiteAssignedTechId.IsCreatedByTechInCurrentSession);

                try
                {
                    savedEstimate.Status = await (estimateService?.GetEstimateStatusCode(savedEstimate.StatusID));
                    estimateLite.StatusCode = savedEstimate.Status;
                    estimateLite.UserAppointmentStatusCode = savedEstimate.UserAppointments?.FirstOrDefault()?.Status;
                    estimateLite.UserAppointmentSubStatusCode = savedEstimate.UserAppointments?.FirstOrDefault()?.SubStatus;
                    await DataManager.Instance.EstimateLiteService.SaveEstimateLite(estimateLite, WorkOrderData.JobSite.ID);
                    await DataManager.Instance.EstimateService.Save(new List<Estimate> { savedEstimate });
                    IsEstimateDeclined = true;
                    // The last value sent is the job site ID for job-site views, otherwise the
                    // ticket ID.
                    MessagingCenter.Send(this, "UpdateEstimates", new Tuple<Models.Ticket.WorkOrder, bool, bool, Guid>(ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, IsJobsite, (IsJobsite ? this.WorkOrderData.JobSite.ID : this.TicketId)));

                }
                catch (Exception ex)
                {
                    savedEstimate = null;
                    Common.PrintMessage("ESTIMATE PRESENT:APPROVEDClicked:Local Database >> " + ex.Message);
                    LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "Estimate Present:ApprovedClicked:Local Database" } });
                }
            }
            else
            {
                // Restore the original status so the screen does not show Declined after a failed
                // save.
                Estimate.StatusID = statusGUID;
                Estimate.Status = statusData;
                await DialogService.ShowAlertAsync(AppResources.EstimateDeclineFail, "", AppResources.OkButtonTitle);
                
            }
            IsBusy = false;
            declineTaps = 0;

        }
    }
}
