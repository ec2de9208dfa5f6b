using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Cache;
using FSMobileApp.Extension;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.General;
using EvleLio.Utils;
using Newtonsoft.Json;
using static EvleLio.Utils.Common;
using static EvleLio.Utils.DataManager;

namespace FSMobileApp.ViewModels
{
    public partial class EstimatePresentationViewModel : ViewModelBase
    {
        async void ConvertClicked()
        {
            // All five dispatch fields are required, and an empty comment counts as missing; any
            // gap stops the conversion before anything is changed.
            if (string.IsNullOrEmpty(DispatchComment) || SelectedPromisedTimeType == null || SelectedPriority == null || SelectedEstimateServiceType == null || SelectedDepartment == null)
            {
                await DialogService.ShowAlertAsync($"{AppResources.AllFieldsAreRequiredAlert}", "", AppResources.OkButtonTitle);
                // Resets the tap count so the next tap is treated as a fresh attempt after the
                // alert.
                convertTaps = 0;
                return;
            }
            IsBusy = true;
            Estimate savedEstimate = null;
            #region Checking status,if have wait until get completed data for server then give response
            // Each block below copies a picked value onto the estimate only when both the pick and
            // the estimate exist, and fresh Priority, ServiceType and PromisedTime objects replace
            // any earlier ones.
            if (SelectedPriority?.ID != null && Estimate!=null)
            {
                Estimate.Priority = new Priority();
                Estimate.PriorityID = SelectedPriority?.ID;
                Estimate.Priority.Name = SelectedPriority?.Name;
                Estimate.Priority.Description = SelectedPriority?.Description;
            }
            if (SelectedEstimateServiceType?.ID != null && Estimate != null)
            {
                Estimate.ServiceType = new ServiceType();
                Estimate.ServiceTypeID = SelectedEstimateServiceType?.ID;
                Estimate.ServiceType.Name = SelectedEstimateServiceType?.Name;
                Estimate.ServiceType.Description = SelectedEstimateServiceType?.Description;
            }
            if (SelectedDepartment?.ID != null && Estimate != null)
            {
                Estimate.DepartmentID = SelectedDepartment?.ID;
            }
            if (SelectedPromisedTimeType?.ID != null && Estimate != null)
            {
                Estimate.PromisedTime = new PromisedTime();
                Estimate.PromisedTime.ID = SelectedPromisedTimeType?.ID;
                Estimate.PromisedTime.PromisedName = SelectedPromisedTimeType?.Name;
                Estimate.PromisedTime.PromisedStartTime = SelectedPromisedTimeType?.BeginTime;
                Estimate.PromisedTime.PromisedEndTime = SelectedPromisedTimeType?.EndTime;
            }
            // The previous status is kept so both failure paths can put it back and leave the
            // estimate unconverted on screen.
            var oldEstimateStatus = Estimate?.Status;
            var oldEstimateStatusID = Estimate?.StatusID;
            // If no Converted status is found, StatusID becomes null and Status becomes an empty
            // string rather than keeping the old value.
            var statusCode = (await DataManager.Instance.EstimateService.GetEstimateStatus(ConstantVariables.EstimateStatus.Converted));
            Estimate.StatusID = statusCode?.ID;
            Estimate.Status = statusCode?.Code ?? string.Empty;
            #endregion

            #region Updating material data at first when estimate get converted to work ticket.
			// Set before the database copy is built so that copy and the ticket made from it carry
			// the flag.
			Estimate.IsUsedToCreateWorkTicket = true;
            // Totals are recalculated first so the saved estimate holds current figures.
            await GetCalculationsInTotalTab();
            savedEstimate = await (estimate?.ToDBEstimate(WorkTicketItems?.ToList(), Estimate?.Options, CommonAttachments?.ToList(), MaterialRequiredList?.ToList()));
            // Only the first user appointment is closed, as Completed and ReadyForReview; an
            // estimate without appointments goes on unchanged.
            var userAppointment = savedEstimate?.UserAppointments?.FirstOrDefault();
            if (userAppointment != null)
            {
                userAppointment.Status = ConstantVariables.UserAppointmentStatus.Completed;
                userAppointment.SubStatus = ConstantVariables.UserAppointmentSubStatus.ReadyForReview;
            }

            string errormessage = null;

            // Associated materials are gathered before the save so invalid picklist IDs are
            // already reset when the estimate is sent or queued.
            await GetAssociatedMaterialItemsforPriceBookItems();
            //Check Material Associate Picklist is valid or not and if not valid then reset the PlistID.
            await CheckMaterialAssociateValidations(WorkTicketItems?.ToList());
            #endregion

            #region Save data and estimate status on server
            // Online, the server's returned estimate replaces the local copy; a null result sends
            // the flow to the alert that shows the server error message.
            if (Utility.IsInternetConnected())
            {
                var data = await (estimateService?.SaveEstimateOnServer(savedEstimate, false));
                savedEstimate = data?.Item1;
                errormessage = data?.Item2;
            }
            else
            {
                // Offline with an appointment, pending EditEstimate entries for this estimate are
                // removed first, so the queue then holds only the completion entry saved just
                // after. Without an appointment the entry is keyed to the work order ID instead of
                // the estimate ID.
                if (IsEstimateAppointment)
                {
                    #region when account has user appointment behaviour then we need to check existing OfflineTransactions is available if yes then delete that data
                    var offlineTransactions = await DataManager.Instance.OfflineTransactionService.GetAllWithChildren(x => x.EntityID == savedEstimate.ID);
                    var transactions = offlineTransactions?.Where(x => x.TransactionType == ConstantVariables.OfflineTransactionsType.EditEstimate)?.ToList();
                    if (transactions != null && transactions.Count > 0)
                    {
                        await DataManager.Instance.OfflineTransactionService.DeleteAllWithChildren(transactions);
                    }
                    #endregion
                }

                //Below code part is for when network not available and user operate as Saving Estimate To Server
                await (estimateService?.SaveOfflineTransactions(IsEstimateAppointment ? savedEstimate.ID : WorkOrderData.ID, operationType: ConstantVariables.OperationType.EstimateComplete, estimateId: savedEstimate.ID, userAppointmentId: savedEstimate?.UserAppointmentId));
            }
            #endregion

            #region Save data on local

            if (savedEstimate != null)
            {
                // The screen's estimate is replaced by a mapped copy of the saved one, so the
                // ticket below is built from saved data.
                Estimate = savedEstimate?.ToAutoMap<Estimates>();

                // The existing lite record supplies the assigned user and the session flag; when
                // none exists, the flag falls back to false.
                var estimateLiteData = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == savedEstimate.ID);

                EstimateLite estimateLite = estimateService?.ConvertToEstimateLite(savedEstimate, ConfigurationService.UserInfo.ID, savedEstimate.OriginWorkTicketID, estimateLiteData?.AssignedUserID, estimateLiteData?.IsCreatedByTechInCurrentSession ?? false);
                try
                {
                    // Status codes are copied from the saved estimate so list views show the
                    // converted state and the closed appointment.
                    estimateLite.StatusCode = savedEstimate.Status;
                    estimateLite.UserAppointmentStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.Status;
                    estimateLite.UserAppointmentSubStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.SubStatus;
                    await DataManager.Instance.EstimateLiteService.SaveEstimateLite(estimateLite, WorkOrderData.JobSite.ID);

                    #region save data for conver estimate to work ticket
                    await DataManager.Instance.EstimateService.Save(new List<Estimate>() { savedEstimate });
                    #endregion

                    #region when network is available then delete the converted estimate with its children from local db
                    // Online, the converted estimate is already on the server, so the local copy
                    // and its children are deleted right after being saved. Offline it stays so
                    // the queued entry can be synced.
                    if (Utility.IsInternetConnected())
                    {
                        #region here fetch data from local db and delete it
                        Estimate dataAfterUpdate=await DataManager.Instance.EstimateService.Get(savedEstimate.ID);
                        if (dataAfterUpdate != null)
                        {
                            await DataManager.Instance.EstimateService.DeleteEstimateWithChildren(dataAfterUpdate.ID);
                        }
                        #endregion
                    }

					#endregion
				}
                catch (Exception ex)
                {
                    // Any local storage failure clears savedEstimate, so no work ticket is created
                    // for this tap.
                    savedEstimate = null;
                    PrintMessage("ESTIMATE PRESENT:ConvertClicked:Local Database >> " + ex.Message);
                    LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "Estimate Present:ConvertToWorkOrderClicked:Local Database" } });
                }
			}
			else
			{
                // The old status goes back before the error is shown, and the user is taken to the
                // dashboard with this screen removed from the back stack.
                Estimate.StatusID = oldEstimateStatusID;
                Estimate.Status = oldEstimateStatus;
                await DialogService.ShowAlertAsync(errormessage, "", AppResources.OkButtonTitle);
                await NavigationService.NavigateToAsyncWithoutSave<DashboardViewModel>(true);
                await NavigationService.RemoveLastFromBackStackAsync();
            }
            #endregion

            #region SHOW NEW WORK TICKET AFTER SAVE
            // A ticket is built only after the estimate was saved and stored locally.
            if (savedEstimate != null)
            {
                var newWorkTicketModel = Estimate?.ToDBWorkTicket(WorkTicketItems?.ToList(),
                                                    MaterialRequiredList?.ToList(),
                                                    DispatchComment,
                                                    CommonAttachments?.ToList(),
                                                    this.IsCopyAllChecked);
                var newWorkTicket = await (newWorkTicketModel);
                var newWO = newWorkTicket;
                if (newWO != null)
                {
                    // Online, the server's created ticket replaces the local model; offline, the
                    // local model is queued for a later CreateWorkOrder sync and kept as it is.
                    if (Utility.IsInternetConnected())
                    {
                        newWO = await(workTicketService?.CreateWorkTicket(newWO));
                    }
                    else
                    {
                        //Below code part is for when network not available and user operate as Estimate To Work Ticket Creation
                        await (workTicketService?.SaveOfflineTransactions
                                                                (entityID: newWO.ID, 
                                                                 operationType: ConstantVariables.OperationType.CreateWorkOrder, 
                                                                 subEntity: EvleLio.Utils.WorkOrderSubEntity.NONE, toggleOffline: true,
                                                                 userAppointmentId: newWO.UserAppointmentId));
                    }

                    // Null here means the server create failed; the offline path always keeps a
                    // non-null ticket.
                    if (newWO != null)
                    {
                        #region save data on local
                        await DataManager.Instance.WorkTicketService.Save(new List<WorkTicket>() { newWO });
                        #endregion
                        // The ticket is read back with its children so the mapped copy includes
                        // job site and appointments.
                        var success = await(DataManager.Instance.WorkTicketService.GetWithChildren(newWO.ID));
                        var newWorkTicketCopy = success.ToAutoMap<Models.Ticket.Ticket>();

                        var workOrderDataCopy = new WorkOrder()
                        {
                            WorkOrderMode = WorkOrderMode.Edit,
                            TicketID = success.ID,
                            WorkOrderType = WorkOrderType.WorkOrder,
                            JobSiteID = success.JobSite.ID,
                        };
                        ConfigurationService.WorkOrder = workOrderDataCopy;
                        // Picks the appointment of the signed-in user, or null when that user has
                        // none on the ticket.
                        GlobalUserAppointment = newWorkTicketCopy?.UserAppointments?.FirstOrDefault(x => x.User.ID == ConfigurationService.UserInfo.ID);
                        DialogService.ShowToast(string.Format(AppResources.NewWorkOrderSucessToast, newWO.TicketNumber), 1500, false);

                        // The dashboard is flagged to reload so the new ticket and the converted
                        // estimate show there.
                        DashboardViewModel.ShouldSyncDashboard = true;

                        await NavigationService.NavigateToAsync<CustomerInfoViewModel>(workOrderDataCopy, false);
                        // The estimate screen is dropped from the back stack so going back from
                        // the ticket cannot reopen a converted estimate.
                        await NavigationService.RemoveLastFromBackStackAsync();
                    }
                    else
                    {
						#region Item is null then set to old value and ask user to try again later

						// The status is restored because the estimate was saved but no ticket was
						// made, and the user is asked to try again later.
						Estimate.StatusID = oldEstimateStatusID;
						Estimate.Status = oldEstimateStatus;

						await DialogService.ShowAlertAsync($"{AppResources.ConvertWorkOrderFailed}", "", AppResources.OkButtonTitle);
						await NavigationService.NavigateToAsyncWithoutSave<DashboardViewModel>(true);
                        await NavigationService.RemoveLastFromBackStackAsync();

                        #endregion
                    }
                }
            }
            #endregion

            IsBusy = false;
        }
    }
}
