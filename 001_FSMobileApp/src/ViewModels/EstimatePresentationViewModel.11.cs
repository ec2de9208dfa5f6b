using Acr.UserDialogs;
using FSMobileApp;
using FSMobileApp.Extension;
using FSMobileApp.Models.Customers;
using FSMobileApp.Models.Departments;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity.Common;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Models;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FSMobileApp.ViewModels
{
    public partial class EstimatePresentationViewModel : ViewModelBase
    {
	    async Task UndoDeclinedClicked()
	    {
		    // Only the first tap runs; taps made while this call is still running return here, and
		    // the counter is reset at the end.
		    if (this.undoDeclineTaps == 0)
			    this.undoDeclineTaps++;
		    else
			    return;

		    LoggerService.ACTrackEvent("EstimatePresentation_View", "Undo Decline Estimate", null);

		    List<string> statusList = new List<string>() { "Declined" };
		    string displayStatus = String.Join(",", statusList.ToArray());

		    if (statusList.Contains(Estimate?.Status))
		    {
			    bool isOkClicked = await DialogService.ShowOptionsAlertAsync(AppResources.MBEstimateUndoDeclinedWarningMsg, "", AppResources.Yes, AppResources.No);
			    if (isOkClicked)
			    {
				    this.IsBusy = true;

				    //Save Backup Data, if cancel btn clicked to set latest value
				    string currStatus = Estimate?.Status;
				    // Keep the old status and signature so they can be put back if the save
				    // returns nothing.
				    Guid? currStatusId = Estimate?.StatusID;
				    string signImg = Estimate.TempCustomerSignImg;

                    //Fetch Open Status
                    var openStatus = await DataManager.Instance.EstimateService.GetEstimateStatus("Open");
                    Estimate.StatusID = openStatus?.ID;
                    Estimate.Status = openStatus?.Code ?? string.Empty;
                    // Clear both signature fields before conversion, so the saved record goes out
                    // without a signature.
                    Estimate.CustomerSignImg = Estimate.TempCustomerSignImg = string.Empty;

                    Estimate savedEstimate = await Estimate?.ToDBEstimate(WorkTicketItems?.ToList(), Estimate?.Options,
					   CommonAttachments?.ToList(), MaterialRequiredList?.ToList());

                    //Online Mode - Save Estimate to Server then update local db with server result.
                    if (Utility.IsInternetConnected())
                    {
	                    var resultData = await estimateService?.SaveEstimateOnServer(savedEstimate, false);

	                    // A null server result sends the flow to the restore branch below.
	                    savedEstimate = resultData?.Item1;
                    }
                    else //Estimate - Undo Declined (Eestimate to "Open" Status - locally).
                    {
	                    // When offline, the converted estimate is kept as the result, so the
	                    // success branch runs and the change is queued for later sync.
	                    await estimateService?.SaveOfflineTransactions(WorkOrderData.ID, "UndoDeclinedEstimate", savedEstimate.ID, savedEstimate?.UserAppointmentId);
                    }

                    if (savedEstimate != null)
                    {
	                    this.CustomerSignImage = null;
	                    this.CustomerSignBtnTitle = AppResources.MBSignatureClickTitle;
	                    this.SignatureExist = false;
	                    this.ClearSignatureClicked();

	                    this.Estimate = savedEstimate.ToAutoMap<Estimates>();

	                    // Put the Open code fetched earlier back on the mapped copy shown on
	                    // screen.
	                    if (this.Estimate != null) this.Estimate.Status = openStatus?.Code;

                        DialogService.ShowToast(AppResources.MBEstimateUndoDeclinedToastMsg, 1500, false);

	                    // To update Estimate status in Master lite table in local db
	                    var estLite = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == savedEstimate.ID);

	                    // Keep the assigned user and the created-in-session flag from the existing
	                    // lite row; with no row they become null and false.
	                    EstimateLite lite = estimateService?.ConvertToEstimateLite(savedEstimate, ConfigurationService.UserInfo.ID, savedEstimate.OriginWorkTicketID, estLite?.AssignedUserID, estLite?.IsCreatedByTechInCurrentSession ?? false);

                        try
                        {
	                        // Look up the status name from StatusID so the lite row and the full
	                        // record carry the same code.
	                        var estimateStatusName = await estimateService?.GetEstimateStatusCode(savedEstimate.StatusID);
                            savedEstimate.Status = estimateStatusName;
                            lite.StatusCode = savedEstimate.Status;

	                        // Only the first appointment's status and sub-status go into the lite
	                        // row.
	                        lite.UserAppointmentStatusCode = savedEstimate.UserAppointments?.FirstOrDefault()?.Status;
	                        lite.UserAppointmentSubStatusCode = savedEstimate.UserAppointments?.FirstOrDefault()?.SubStatus;

	                        await DataManager.Instance.EstimateLiteService.SaveEstimateLite(lite, WorkOrderData.JobSite.ID);

	                        await DataManager.Instance.EstimateService.Save(new List<Estimate> { savedEstimate });

                            this.IsEstimateApproved = true;
	                        this.SignatureExist = true;

	                        // The last tuple item is the job site ID for a job site, otherwise the
	                        // ticket ID.
	                        MessagingCenter.Send<EstimatePresentationViewModel, Tuple<WorkOrder, bool, bool, Guid>>(this, "UpdateEstimates",
								new Tuple<WorkOrder, bool, bool, Guid>(this.ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, IsJobsite, IsJobsite ? ConfigurationService.WorkOrder.JobSiteID : this.TicketId));
                        }
                        catch (Exception ex)
                        {
	                        savedEstimate = null;
	                        Common.PrintMessage($"ESTIMATE PRESENT:UndoDeclinedClicked:Local Database >> {ex.Message}");
	                        LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "Estimate Present:UndoDeclinedClicked:Local Database" } });
                        }
                    }
                    else
                    {
						this.Estimate.StatusID = currStatusId;
						this.Estimate.Status = currStatus;

						this.Estimate.CustomerSignImg = this.Estimate.TempCustomerSignImg = signImg;

						this.AlreadySaveSignatures();

						await this.DialogService.ShowAlertAsync(AppResources.EstimateUndoDeclinedFail, "", AppResources.OkButtonTitle);
					}

					this.IsBusy = false;
			   }
		   }
		   else
		   {
			   // For example, "Declined" is shown as the allowed status next to the estimate's
			   // current one.
			   await this.DialogService.ShowAlertAsync($"{string.Format(AppResources.EstimateUndoDeclineFailed, Estimate?.Status, displayStatus)}", "", AppResources.OkButtonTitle);
		   }

		   this.undoDeclineTaps = 0;
	    }
    }
}
