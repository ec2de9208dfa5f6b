using FSMobileApp.ViewModels.Base;
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using FSMobileApp.Views;
using FSMobileApp.Services.Navigation;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Extension;
using System.Threading.Tasks;
using EvleLio.Logger;
using FSMobileApp.Services.Logger;
using EvleLio.Entity.FS;
using FSMobileApp.Services.Json;
using FSMobileApp.Helpers;
using FSMobileApp.CustomCells;
using Plugin.Media.Abstractions;
using Plugin.Media;
using EvleLio.Entity;
using EvleLio.Logger.Cloud;
using FSMobileApp.Services;
using Matcha.BackgroundService;
using EvleLio.Utils;
using EvleLio.Handler;
using EvleLio.Entity.Inventory;
using Syncfusion.SfRichTextEditor.XForms;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using EvleLio.Entity.FS.Estimate;
using Newtonsoft.Json;
using FSMobileApp.Extension.Pricebook;
using EvleLio.Entity.FS.PricebookItem;
using FSMobileApp.Services.Estimate;
using SAPSQLite;
using Plugin.SimpleAudioPlayer;
using FSMobileApp.Extension.Estimate;
using System.Runtime.InteropServices;
using FSMobileApp.Models.User;
using FSMobileApp.Models.Process;
using FSMobileApp.Services.WorkOrders;
using FSMobileApp.Pagse;
using FSMobileApp.CustomCells;
using FSMobileApp.Messages;
using FSMobileApp.Enum;
using FSMobileApp.Services;
using FSMobileApp.Models.PaymentSession;
using FSMobileApp.Services.SF.JobService;
using FSMobileApp.ComponentModels;

namespace FSMobileApp.ViewModels
{
    public partial class EstimateOptionViewModel : ViewModelBase
    {
        public async override Task DoneClicked()
        {
            LoggerService.ACTrackEvent("EstimateOption_View", "Saved Pressed");
            Xamarin.Forms.DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // doneTaps acts as a re-entry guard, so a second tap while a save is running returns
            // at once. It is set back to 0 on every path that reaches the end of the method.
            if (doneTaps == 0)
            {
                doneTaps++;
            }
            else
            {
                return;
            }
            if (IsEditable)
            {
                IsBusy = true;
                if (ValidateEstimateRequest())
                {
                    if (await ValidationEstimateRequest())
                    {
                        // The totals are recalculated first so that Estimate.Total reflects the
                        // current items and not a stale TotalAmount.
                        await GetCalculationsInTotalTab();
                        Estimate.Total = Convert.ToDecimal(TotalAmount);

                        // The comparison is strict, so a total equal to TotalMax is rejected with
                        // the TotalMaxAmount alert.
                        if (Estimate.Total < Convert.ToDecimal(TotalMax))
                        {
                            EvleLio.Entity.FS.Estimate.Estimate savedEstimate = null;

                            if (IsNewEstimate)
                            {
                                var estimateList = await DataManager.Instance.EstimateLiteService.GetAllWithChildren(x => x.JobSiteID == WorkOrderData.JobSite.ID, 1);
                                // The new number is the count of estimates already stored for this
                                // job site plus one, padded to five digits. For example, 3
                                // existing estimates gives "T-00004". If the lookup returns null,
                                // the sum is null, ToString gives an empty string and the result
                                // is "T-00000".
                                Estimate.EstimateNo = "T-" + (estimateList?.Count + 1).ToString().PadLeft(5, '0');
                                Estimate.OriginWorkTicketID = WorkOrderData?.ID;
                            }

                            // The terms-and-conditions tracker is looked up by the user's company,
                            // and its ID is null when none is stored.
                            var estimateTermsAndConditionTrackerList = await DataManager.Instance.EstimateTermsAndConditionTrackerService.Get(x => x.CompanyID == ConfigurationService.UserInfo.Company.ID, 1);
                            Estimate.TermsAndConditionTrackerID = estimateTermsAndConditionTrackerList?.ID;

                            if (IsNewEstimate)
                            {
                                // A new estimate always starts in the "Open" status and takes that
                                // status's code.
                                var statusCodeTypeSystem = await DataManager.Instance.EstimateService.GetEstimateStatus("Open");
                                Estimate.StatusID = statusCodeTypeSystem?.ID;
                                Estimate.Status = statusCodeTypeSystem?.Code ?? string.Empty;
                            }
                            else
                            {
                                // For an existing estimate the status ID is kept and only its code
                                // is refreshed from the local code table.
                                var estimateStatusCodeTypeSystem = await DataManager.Instance.CodeTypeSystemService.Get(x => x.ID == Estimate.StatusID, 1);
                                Estimate.Status = estimateStatusCodeTypeSystem?.Code ?? string.Empty;
                            }

                            // Local attachments are uploaded before SaveAttachmentsInDB runs. The
                            // list that SaveAttachmentsInDB returns is what goes into ToDBEstimate
                            // below.
                            if (attachmentsNotExistsOnServer?.Count > 0)
                                await UploadingLocalAttachmentsToServer(attachmentsNotExistsOnServer);

                            // temporaryStorage is passed into the DB conversion at the
                            // ToDBEstimate call, so it has to be built before that step.
                            var temporaryStorage = SaveAttachmentsInDB();

                            if (attachmentsExistsOnServer?.Count > 0)
                                await UpdateAttachmentChangesToServer(attachmentsExistsOnServer);
                            if (deletePricebookAttachmentsInDB?.Count > 0)
                                await DeletePricebookAttachmentsInDB(deletePricebookAttachmentsInDB);

                            Estimate.PromisedTime = WorkOrderData?.PromisedTime;
                            Estimate.Contact = WorkOrderData?.Contact;
                            Estimate.Customer = WorkOrderData?.Customer;
                            Estimate.RequestedBy = WorkOrderData.RequestedBy;
                            // Duration is built only from the fields that are filled in, and if
                            // both are empty the existing Duration is left untouched. A value that
                            // fails to parse counts as 0. Minutes over 59 roll into hours, so "1"
                            // and "90" give 2:30:00.
                            if (!string.IsNullOrEmpty(Estimate?.HourDuration) && !string.IsNullOrEmpty(Estimate?.MinuteDuration))
                            {
                                int.TryParse(Estimate?.HourDuration, out int hour);
                                int.TryParse(Estimate?.MinuteDuration, out int min);
                                TimeSpan timespan = new TimeSpan(hour, min, 0);
                                Estimate.Duration = timespan;
                            }
                            else if (!string.IsNullOrEmpty(Estimate?.HourDuration))
                            {
                                int.TryParse(Estimate?.HourDuration, out int hour);
                                TimeSpan timespan = new TimeSpan(hour, 0, 0);
                                Estimate.Duration = timespan;
                            }
                            else if (!string.IsNullOrEmpty(Estimate?.MinuteDuration))
                            {
                                int.TryParse(Estimate?.MinuteDuration, out int min);
                                TimeSpan timespan = new TimeSpan(0, min, 0);
                                Estimate.Duration = timespan;
                            }

                            // Priority and service type are replaced only when a selection with an
                            // ID exists. Otherwise the values already on the estimate stay as they
                            // are.
                            if (SelectedPriority?.ID != null)
                            {
                                Estimate.Priority = new Models.Ticket.Priority();
                                Estimate.PriorityID = SelectedPriority?.ID;
                                Estimate.Priority.Name = SelectedPriority.Name;
                                Estimate.Priority.Description = SelectedPriority.Description;
                            }

                            //NOTE: Estimate level in DB
                            Estimate.DepartmentID = SelectedDepartment?.ID;
                            if (SelectedEstimateServiceType?.ID != null)
                            {
                                Estimate.ServiceType = new Models.Ticket.ServiceType();
                                Estimate.ServiceTypeID = SelectedEstimateServiceType?.ID;
                                Estimate.ServiceType.Name = SelectedEstimateServiceType.Name;
                                Estimate.ServiceType.Description = SelectedEstimateServiceType.Description;
                            }

                            var estimate = await Estimate?.ToDBEstimate(WorkTicketItems?.ToList(), Estimate?.Options, temporaryStorage?.ToList(), MaterialRequiredList?.ToList());
                            savedEstimate = estimate;

                            // When online, the server's copy replaces the local one. A null result
                            // there skips the local update and leads to the failure alert.
                            if (FSMobileApp.ViewModels.Base.Utility.IsInternetConnected())
                            {
                                var tupleitem = await (estimateService?.SaveEstimateOnServer(savedEstimate));

                                savedEstimate = tupleitem?.Item1;
                            }
                            else
                            {
                                // When offline, only a queued transaction holding the work order,
                                // operation type and estimate IDs is stored. The converted
                                // estimate itself is still saved locally below.
                                string operationType = IsNewEstimate ? ConstantVariables.OperationType.AddEstimate : ConstantVariables.OperationType.EditEstimate;

                                await (estimateService?.SaveOfflineTransactions(WorkOrderData.ID, operationType, savedEstimate.ID, savedEstimate?.UserAppointmentId));
                            }

                            if (savedEstimate != null)
                            {
                                // The existing lite record is read so that an edit keeps its
                                // assigned user and its created-in-session flag.
                                var estimateLite = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == savedEstimate.ID);

                                EstimateLite dbEstimateLite = estimateService?.ConvertToEstimateLite(
                                                                savedEstimate,
                                                                ConfigurationService.UserInfo.ID,
                                                                IsNewEstimate ? (Guid?)TicketId : savedEstimate.OriginWorkTicketID,
                                                                IsNewEstimate ? null : estimateLite?.AssignedUserID,
                                                                (IsNewEstimate || estimateLite.IsCreatedByTechInCurrentSession)
                                                                );
                                try
                                {
                                    // The status code is resolved again from StatusID because the
                                    // server copy may carry a different status than the one set
                                    // above.
                                    savedEstimate.Status = await (estimateService?.GetEstimateStatusCode(savedEstimate.StatusID));
                                    dbEstimateLite.StatusCode = savedEstimate.Status;
                                    dbEstimateLite.UserAppointmentStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.Status;
                                    dbEstimateLite.UserAppointmentSubStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.SubStatus;

                                    // The lite record is saved before the full estimate, and both
                                    // are saved per job site.
                                    await DataManager.Instance.EstimateLiteService.SaveEstimateLite(dbEstimateLite, WorkOrderData.JobSite.ID);
                                    await DataManager.Instance.EstimateService.Save(new List<EvleLio.Entity.FS.Estimate.Estimate>() { savedEstimate });

                                    // Only estimate-type work orders update the dashboard.
                                    if (WorkOrderData.WorkOrderType == WorkOrderType.Estimate)
                                        MessagingCenter.Send(this, "UpdateEstimateInDashboard", savedEstimate);
                                }
                                catch (Exception ex)
                                {
                                    // A local storage failure clears savedEstimate, so the user
                                    // sees the fail alert even if the server save succeeded.
                                    savedEstimate = null;
                                    EvleLio.Utils.Common.PrintMessage("ESTIMATE:SaveClicked:Local Database >> " + ex.Message);
                                    LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "Estimate:SaveClicked:Local Database" } });
                                }
                            }

                            if (IsEditable)
                            {
                                if (savedEstimate != null)
                                {
                                    var msg = IsNewEstimate ? AppResources.EstimateAddSuccessAlert : AppResources.EstimateEditSuccessAlert;

                                    DialogService.ShowToast(msg, 1500);
                                    // A new estimate stays on this screen and reloads it with the
                                    // saved estimate, while an edit pops back to the list when
                                    // IsNavigate is set.
                                    if (IsNewEstimate == true)
                                    {
                                        await Initialize(new Tuple<WorkOrder, EvleLio.Entity.FS.Estimate.Estimate, bool, bool>(ConfigurationService?.WorkOrder, savedEstimate, true, IsEstimateAppointment));
                                    }
                                    else if (IsNavigate)
                                    {
                                        // When opened from the presentation view, that page is
                                        // removed first so that the pop lands on the estimates
                                        // list.
                                        if (ParentInstance is EstimatePresentationViewModel)
                                        {
                                            await NavigationService?.RemoveEstimatePresentationViewPage();

                                            await NavigationService?.NavigateToPopAsync<EstimatesViewModel>();
                                        }
                                        else
                                        await NavigationService.NavigateToPopAsync<EstimatesViewModel>();
                                    }

                                    // Job-site parents are refreshed by job site ID, and any other
                                    // parent is refreshed by TicketId with the current IsJobsite
                                    // flag.
                                    var parent = ParentInstance as EstimatePresentationViewModel;
                                    if (parent != null && parent != null && parent.IsJobsite)
                                    {
                                        MessagingCenter.Send(this, "UpdateEstimates", new Tuple<WorkOrder, bool, bool, Guid>(ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, true, WorkOrderData.JobSite.ID));
                                    }
                                    else if ((ParentInstance as EstimatesViewModel)?.IsJobSite == true)
                                    {
                                        MessagingCenter.Send(this, "UpdateEstimates", new Tuple<WorkOrder, bool, bool, Guid>(ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, true, WorkOrderData.JobSite.ID));
                                    }
                                    else
                                    {
                                        MessagingCenter.Send(this, "UpdateEstimates", new Tuple<WorkOrder, bool, bool, Guid>(ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, IsJobsite, TicketId));
                                    }
                                }
                                else
                                {
                                    string msg = IsNewEstimate ? AppResources.EstimateAddFailAlert : AppResources.EstimateEditFailAlert;
                                    await DialogService.ShowAlertAsync(string.Format(msg), "", AppResources.OkButtonTitle);
                                }
                            }
                        }
                        else
                        {
                            await DialogService?.ShowAlertAsync(AppResources.TotalMaxAmount, "", AppResources.OkButtonTitle);
                        }

                    }
                }
                else
                {
                    await DialogService.ShowAlertAsync(AppResources.FillRequiredFieldAlert, "", AppResources.OkButtonTitle);
                }
                doneTaps = 0;
                IsBusy = false;
            }
            else
            {
                // In read-only mode nothing is saved. An existing estimate just returns to the
                // list, and a new one stays on this screen.
                if (!IsNewEstimate)
                    await NavigationService.NavigateToPopAsync<EstimatesViewModel>();
                doneTaps = 0;
            }
        }
    }
}
