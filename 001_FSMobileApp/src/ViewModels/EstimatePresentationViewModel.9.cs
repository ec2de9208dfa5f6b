using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FSMobileApp.Extension;
using FSMobileApp.Models.Estimate;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using EvleLio.DatabaseService.FS.Estimate;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using Xamarin.Forms;

namespace FSMobileApp.ViewModels
{
    public partial class EstimatePresentationViewModel : ViewModelBase
    {
        /// <summary>
        /// To mark estimate completed.
        /// </summary>
        private async Task OnCompleteTapped()
        {
            // A second tap while the first is still running returns here; every exit path below
            // resets the counter so the next tap is handled again.
            if (completeTaps == 0)
            {
                completeTaps += 1;
            }
            else
            {
                return;
            }

            LoggerService.ACTrackEvent("EstimatePresentation_View", "Complete Estimate");

            if (Estimate?.UserAppointments == null ||
                Estimate?.UserAppointments?.Count() == 0)
            {
                completeTaps = 0;
                await DialogService.ShowAlertAsync(String.Format(AppResources.CanNotCompleteEstimateError), "", AppResources.OkButtonTitle);
                return;
            }

            // Only these statuses may move to completed; the joined list,
            // "Open,Approved,Submitted,Declined", goes into the error message. A null status
            // matches none of them and is rejected.
            List<string> permissibleStatus = new List<string> { "Open", "Approved", "Submitted", "Declined" };
            var validateMessage = string.Join(",", permissibleStatus.ToArray());
            if (!permissibleStatus.Contains(Estimate?.Status))
            {
                completeTaps = 0;
                await DialogService.ShowAlertAsync(String.Format(AppResources.EstimateStatusValidationFailed, Estimate?.Status, "Completed", validateMessage), "", AppResources.OkButtonTitle);
                return;
            }

            bool confirmCompleteAlert = await DialogService.ShowOptionsAlertAsync(String.Format(AppResources.EstimateCompleteAlert, Estimate?.Status), "", AppResources.OkButtonTitle, AppResources.CancelNavTitle);
            if (confirmCompleteAlert)
            {
                IsBusy = true;

                Estimate savedEstimate = await estimate?.ToDBEstimate(WorkTicketItems?.ToList(), Estimate?.Options, CommonAttachments?.ToList(), MaterialRequiredList?.ToList());
                // Only the first appointment is marked completed and ready for review.
                var userAppointment = savedEstimate?.UserAppointments?.FirstOrDefault();
                if (userAppointment != null)
                {
                    userAppointment.Status = "completed";
                    userAppointment.SubStatus = "readyForReview";
                }

                if (Utility.IsInternetConnected())
                {
                    var resultModel = await estimateService?.SaveEstimateOnServer(savedEstimate, false);
                    // The server result replaces the local copy; a null result ends in the failure
                    // alert below.
                    savedEstimate = resultModel?.Item1;
                }
                else
                {
                    // Save Offline API request
                    if (IsEstimateAppointment)
                    {
                        // Appointment estimates queue a completion keyed by the estimate ID;
                        // otherwise an edit is queued against the work order. The local copy is
                        // kept, so the offline path still reports success.
                        await estimateService?.SaveOfflineTransactions(savedEstimate.ID, ConstantVariables.OperationType.EstimateComplete, savedEstimate.ID, savedEstimate?.UserAppointmentId);
                    }
                    else
                    {
                        await estimateService?.SaveOfflineTransactions(WorkOrderData.ID, ConstantVariables.OperationType.EditEstimate, savedEstimate.ID, WorkOrderData?.UserAppointmentId);
                    }
                }

                if (savedEstimate != null)
                {
                    Estimate = savedEstimate?.ToAutoMap<Models.Estimate.Estimates>();

                    DialogService.ShowToast(AppResources.EstimateCompleteSuccess);

                    // Read before conversion so the assigned user and session flag carry over to
                    // the new lite record.
                    var estimateApmt = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == savedEstimate.ID);

                    var estimateLite = estimateService?.ConvertToEstimateLite(savedEstimate, ConfigurationService.UserInfo.ID, savedEstimate.OriginWorkTicketID, estimateApmt?.AssignedUserID, estimateApmt.IsCreatedByTechInCurrentSession);

                    try
                    {
                        // Status codes are copied onto the lite record so lists built from it show
                        // the completion.
                        estimateLite.StatusCode = savedEstimate.Status;
                        estimateLite.UserAppointmentStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.Status;
                        estimateLite.UserAppointmentSubStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.SubStatus;

                        await DataManager.Instance.EstimateLiteService.SaveEstimateLite(estimateLite, WorkOrderData.JobSite.ID);

                        // Saving Estimate to local DB
                        await DataManager.Instance.EstimateService.Save(new List<Estimate> { savedEstimate }, false);

                        // Set only after both local saves succeed; an exception above leaves it
                        // false.
                        IsEstimateCompleted = true;

                        // Remove the completed estimate from local database.
                        if (IsEstimateAppointment && Utility.IsInternetConnected())
                        {
                            // Runs only when online; offline the local copy stays beside the
                            // queued transaction.
                            var estimateData = await DataManager.Instance.EstimateService.Get(savedEstimate.ID);
                            if (estimateData != null)
                            {
                                await DataManager.Instance.EstimateService.DeleteEstimateWithChildren(estimateData.ID);
                            }
                        }

                        // set Dashboard page as parent and pop current page.
                        if (IsEstimateAppointment && ShouldRedirectToDashboard)
                        {
                            // Navigate first, then drop the last back-stack entry, so back does
                            // not return here.
                            await NavigationService.NavigateToAsyncWithoutSave<DashboardViewModel>(true);

                            await NavigationService.RemoveLastFromBackStackAsync();
                        }
                        else
                        {
                            if (IsEstimateAppointment)
                            {
                                MessagingCenter.Send(this, "UpdateDashboardAfterEstimateComplete", true);
                            }

                            // The last tuple item is the jobsite ID for jobsite estimates,
                            // otherwise the ticket ID.
                            MessagingCenter.Send(this, "UpdateEstimates",
                                new Tuple<Models.Ticket.WorkOrder, bool, bool, Guid>(
                                    ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, IsJobsite, IsJobsite ? ConfigurationService.WorkOrder.JobSiteID : TicketId));

                            if (ParentInstance is EstimatesViewModel)
                            {
                                await NavigationService?.NavigateToPopAsync<EstimatesViewModel>();
                            }

                            if (ParentInstance is EstimateOptionViewModel)
                            {
                                await NavigationService?.RemoveEstimatesViewPage();
                                await NavigationService?.NavigateToPopAsync<EstimatesViewModel>();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Local store and navigation errors are only logged; no alert is shown and
                        // the server save stays as it is.
                        savedEstimate = null;
                        Common.PrintMessage("ESTIMATE PRESENT:COMPLETEDClicked:Local Database >> " + ex.Message);
                        LoggerService.ACTrackError(ex, new Dictionary<string, string>
                        {
                            { "Method", "Estimate Present:COMPLETEDClicked:Local Database" }
                        });
                    }
                }
                else
                {
                    await DialogService.ShowAlertAsync(AppResources.EstimateCompleteFail, "", AppResources.OkButtonTitle);
                }
            }
            // Also reached when the confirmation is cancelled.
            IsBusy = false;

            completeTaps = 0;
        }
    }
}
