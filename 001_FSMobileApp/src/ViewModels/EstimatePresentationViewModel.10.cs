using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FSMobileApp.Effects;
using FSMobileApp.Extension;
using FSMobileApp.Models.ContentPageParameter;
using FSMobileApp.Models.Customer;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Models.TicketWorkflow;
using FSMobileApp.ViewModels.Base;
using EvleLio.DatabaseService;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.AM;
using EvleLio.Entity.FS.Configuration;
using EvleLio.Entity.FS.Equipment;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Entity.FS.Photo;
using EvleLio.Entity.FS.Ticket;
using EvleLio.Utils;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Xamarin.Forms;

namespace FSMobileApp.ViewModels
{
    public partial class EstimatePresentationViewModel : ViewModelBase
    {
        public async Task ConvertClickedAsync()
        {
            // convertTaps blocks repeat taps while the awaits below are pending. Every branch that
            // returns normally sets it back to 0 so the button works again.
            if (convertTaps != 0)
                return;
            convertTaps++;

            LoggerService.ACTrackEvent("EstimatePresentation_View", "Convert Estimate");

            var getEstimateEntity = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == Estimate.ID);

            var statusList = new List<string> { "Approved" };

            // When offline, an estimate with no appointments can be converted only if the
            // technician created it in this session. Otherwise the offline alert is shown instead
            // of the validation messages below.
            if (Utility.IsInternetConnected() == false && getEstimateEntity.IsCreatedByTechInCurrentSession == false
                && (Estimate?.UserAppointments == null || Estimate?.UserAppointments?.Count() == 0))
            {
                convertTaps = 0;
                await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert);
            }
            else
            {
                if (Estimate?.UserAppointments == null || Estimate?.UserAppointments?.Count() == 0)
                {
                    // A work order gets the merge-only message; any other order type gets the
                    // general cannot-convert message.
                    string message = WorkOrderData?.WorkOrderType == WorkOrderType.WorkOrder ? AppResources.CanNotConvertOnlyMergeError : AppResources.CanNotConvertEstimateError;
                    await DialogService.ShowAlertAsync(message);

                    convertTaps = 0;
                }
                else if (!statusList.Contains(Estimate?.Status))
                {
                    convertTaps = 0;
                    await DialogService.ShowAlertAsync(AppResources.NewWorkOrderValidationMsg);
                }
                else
                {
                    // Only an approved estimate with at least one appointment reaches this point.
                    // It switches to tab 1 before opening the conversion panel.
                    ChangeTab(1);
                    ConvertPopUp = true;
                    convertTaps = 0;
                }
            }
        }

        private async Task UndoApprovalClicked()
        {
            // The same re-entry guard as convertTaps. It is reset once at the end, including when
            // the user answers No.
            if (undoApprovalTaps != 0)
                return;
            undoApprovalTaps++;

            LoggerService.ACTrackEvent("EstimatePresentation_View", "Undo Approval Estimate");

            var status = new List<string> { "Approved" };
            // Joins the allowed statuses into a comma list for the failure alert, e.g. "Approved".
            string statusText = string.Join(",", status.ToArray());
            if (status.Contains(Estimate?.Status))
            {
                var result = await DialogService.ShowOptionsAlertAsync(AppResources.MBEstimateUndoApproveWarningMsg,
                                                                          string.Empty,
                                                                          AppResources.Yes,
                                                                          AppResources.No);

                if (result == true)
                {
                    EvleLio.Entity.FS.Estimate.Estimate savedEstimate = null;

                    IsBusy = true;

                    // The previous status and signature are kept so the else branch can restore
                    // them if the save yields nothing.
                    var currentEstimateStatus = Estimate?.Status;
                    var currentEstimateStatusId = Estimate?.StatusID;
                    var customerSign = Estimate.TempCustomerSignImg;

                    var statusData = await DataManager.Instance.EstimateService.GetEstimateStatus("Open");
                    Estimate.StatusID = statusData?.ID;
                    Estimate.Status = statusData?.Code ?? string.Empty;
                    // Both signature fields are cleared before ToDBEstimate, so the reopened
                    // estimate is built without the customer signature.
                    Estimate.TempCustomerSignImg = Estimate.CustomerSignImg = string.Empty;
                    var estimateData = await Estimate?.ToDBEstimate(WorkTicketItems?.ToList(), Estimate?.Options, CommonAttachments?.ToList(), MaterialRequiredList?.ToList());

                    savedEstimate = estimateData;

                    if (Utility.IsInternetConnected())
                    {
                        // Online, the server result replaces the local copy. A null Item1 sends
                        // control to the restore branch.
                        var result2 = await estimateService?.SaveEstimateOnServer(savedEstimate, false);
                        savedEstimate = result2?.Item1;
                    }
                    else
                    {
                        // Offline, the undo is queued under "UndoApproveEstimate" and
                        // savedEstimate stays the locally built estimate, so the success branch
                        // follows.
                        await estimateService?.SaveOfflineTransactions(WorkOrderData.ID, "UndoApproveEstimate", savedEstimate.ID, savedEstimate?.UserAppointmentId);
                    }

                    if (savedEstimate != null)
                    {
                        CustomerSignImage = null;
                        CustomerSignBtnTitle = AppResources.MBSignatureClickTitle;
                        SignatureExist = false;
                        ClearSignatureClicked();
                        // Estimate is replaced by a mapped copy of the saved entity, then given
                        // the "Open" code looked up above.
                        Estimate = savedEstimate.ToAutoMap<Estimates>();
                        if (Estimate != null)
                            Estimate.Status = statusData?.Code;
                        DialogService.ShowToast(AppResources.MBEstimateUndoApproveToastMsg, 1500);

                        //update EstimateLite to save current status
                        var estimateLiteEntity = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == savedEstimate.ID);
                        var estimateLiteData = estimateService?.ConvertToEstimateLite(savedEstimate, ConfigurationService.UserInfo.ID, savedEstimate.OriginWorkTicketID,
                        estimateLiteEntity?.AssignedUserID, estimateLiteEntity.IsCreatedByTechInCurrentSession);
                        try
                        {
                            // The status code is resolved from StatusID before both the lite
                            // record and the full estimate are written locally.
                            savedEstimate.Status = await estimateService?.GetEstimateStatusCode(savedEstimate.StatusID);
                            estimateLiteData.StatusCode = savedEstimate.Status;
                            // The lite record takes its appointment status and sub-status from the
                            // first appointment only. They are null when there is none.
                            estimateLiteData.UserAppointmentStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.Status;
                            estimateLiteData.UserAppointmentSubStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.SubStatus;
                            await DataManager.Instance.EstimateLiteService.SaveEstimateLite(estimateLiteData, WorkOrderData.JobSite.ID);
                            await DataManager.Instance.EstimateService.Save(new List<EvleLio.Entity.FS.Estimate.Estimate> { savedEstimate });
                            IsEstimateApproved = true;
                            SignatureExist = true;
                            // The final Guid is the job site ID for job-site views and TicketId
                            // otherwise.
                            MessagingCenter.Send(this, "UpdateEstimates", new Tuple<Models.Ticket.WorkOrder, bool, bool, Guid>(ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, IsJobsite, IsJobsite ? ConfigurationService.WorkOrder.JobSiteID : TicketId));
                        }
                        catch (Exception lex)
                        {
                            // A local write failure is only logged. The screen state set above is
                            // kept and no alert is shown.
                            savedEstimate = null;
                            Common.PrintMessage($"ESTIMATE PRESENT:APPROVEDClicked:Local Database >> {lex.Message}");

                            LoggerService.ACTrackError(
                                lex,
                                new Dictionary<string, string>
                                {
                                        { "Method", "Estimate Present:ApprovedClicked:Local Database"}
                                }
                            );
                        }
                    }
                    else
                    {
                        Estimate.StatusID = currentEstimateStatusId;
                        Estimate.Status = currentEstimateStatus;
                        Estimate.TempCustomerSignImg = Estimate.CustomerSignImg = customerSign;
                        AlreadySaveSignatures();
                        await DialogService.ShowAlertAsync(AppResources.EstimateUndoApproveFail);
                    }

                    IsBusy = false;
                }
            }
            else
            {
                await DialogService.ShowAlertAsync(string.Format(AppResources.EstimateUndoApprovalFailed, Estimate?.Status, statusText));
            }
            undoApprovalTaps = 0;
        }
    }
}
