using System;
using FSMobileApp.Models.Jobsite;
using FSMobileApp.Services.Equipments;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.ViewModels;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using EvleLio.Enums;
using EvleLio.Models.Request;
using EvleLio.Response.Models.Core;
using System.Collections.Generic;
using System.Threading.Tasks;
using FSMobileApp.Extension;
using FSMobileApp.Models.Ticket;
using System.Linq;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Services.WorkTicket;
using EvleLio.Enums.FS;
using FSMobileApp.Services.Logger;
using Microsoft.AppCenter.Crashes;
using FSMobileApp.Views;
using Xamarin.Forms;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.WorkTicketAttachments;

namespace FSMobileApp.Services.SyncService
{
    public partial class SyncService : ISyncService
    {
        private async Task UpdateWorkingStatusOfEstimate(Guid estimateID, OfflineTransaction transaction, bool isTransactionDelete)
        {
            try
            {
                var estimate = await DataManager.Instance.EstimateService.GetWithChildren(estimateID);

                if (estimate != null)
                {
                    // When offline, the transaction is neither saved nor deleted, so it stays
                    // queued exactly as it was.
                    if (Utility.IsInternetConnected())
                    {
                        var data = await workTicketService.UpdateEstimateStatusAsync(estimate.UserAppointmentId);
                        if (data == true)
                        {
                            // On success the queue item is removed only when isTransactionDelete
                            // is set. Otherwise it is left untouched for the caller.
                            if (isTransactionDelete)
                            {
                                // The item is flagged processed before it is deleted, so any copy
                                // still held elsewhere also reads as processed.
                                transaction.IsProcessed = true;
                                await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                            }
                        }
                        else
                        {
                            // On failure the item is kept in the queue and marked processed. The
                            // failure record is stored with the estimate flag, so it is keyed by
                            // the estimate ID.
                            transaction.IsProcessed = true;
                            await DataManager.Instance.OfflineTransactionService.Save(transaction);

                            InsertFailedTransaction(estimateID, "Estimate_Working", transaction.UserAppointmentID, true);
                        }
                    }
                }
                else
                {
                    transaction.IsProcessed = true;
                    await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                }
            }
            catch (Exception ex)
            {
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SyncService >> UpdateWorkingStatus" } });
            }
        }


        private async Task UpdateWorkingStatus(Guid workTicketID, OfflineTransaction transaction, bool IsTransactionDelete)
        {
            try
            {
                var workTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(workTicketID);
                if (workTicket != null)
                {
                    if (Utility.IsInternetConnected())
                    {
                        var responseMessage = await workTicketService.PutReleaseBackAsync(workTicket, ConstantVariables.OperationType.Working, false);
                        // A response with no Item1 counts as failure, including a null response.
                        if (responseMessage?.Item1 != null)
                        {
                            if (IsTransactionDelete)
                            {
                                transaction.IsProcessed = true;
                                await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                            }
                        }
                        else
                        {
                            transaction.IsProcessed = true;
                            await DataManager.Instance.OfflineTransactionService.Save(transaction);

                            InsertFailedTransaction(workTicketID, ConstantVariables.OperationType.Working, transaction.UserAppointmentID);
                        }
                    }
                }
                else
                {
                    // If the ticket no longer exists locally, the queue item is dropped without
                    // recording a failure.
                    transaction.IsProcessed = true;
                    await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                }
            }
            catch (Exception ex)
            {
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SyncService >> UpdateWorkingStatus" } });
            }
        }

        public async Task SyncSaveTransaction(Guid workTicketID, OfflineTransaction transaction)
        {
            try
            {
                var workTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(workTicketID);

                switch (transaction.subEntity)
                {
                    case WorkOrderSubEntity.Task:
                    case WorkOrderSubEntity.WorkItem:
                        await SaveWorkTicket(workTicketID, transaction, workTicket, transaction.subEntity);
                        break;
                    case WorkOrderSubEntity.ReleaseBack:
                    case WorkOrderSubEntity.Payment:

                        // If the ticket is missing locally, this throws. The catch below then
                        // records a "Save" failure.
                        if (workTicket.Payment != null)
                        {
                            var paidDetails = await DataManager.Instance.PaidDetailService.GetAllWithChildren(x => x.PaymentID == workTicket.Payment.ID);
                            // An empty result leaves any PaidDetails already on the payment in
                            // place.
                            if (paidDetails.Count > 0)
                            {
                                workTicket.Payment.PaidDetails = new List<PaidDetail>();
                                workTicket.Payment.PaidDetails = paidDetails;
                            }
                        }
                        await SaveWorkTicket(workTicketID, transaction, workTicket, transaction.subEntity);
                        break;
                    // Other sub-entities do nothing here, and the queue item is left as it was.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);

                InsertFailedTransaction(workTicketID, "Save", transaction.UserAppointmentID);

                Common.PrintMessage("Sync Service:Save:Local Database:SyncSaveTransaction>> " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SyncService >> SyncSaveTransaction" } });
            }
        }

        public async Task SyncCreateWorOrderTransaction(Guid workTicketID, OfflineTransaction transaction)
        {
            try
            {
                var workTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(workTicketID);

                await CreateWorkTicket(workTicketID, transaction, workTicket);
            }
            catch (Exception ex)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);

                InsertFailedTransaction(workTicketID, "CreateWorkOrder", transaction.UserAppointmentID);

                Common.PrintMessage("Sync Service:Create Work Order:Local Database:SyncCreateWorOrderTransaction>> " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SyncService >> SyncCreateWorOrderTransaction" } });
            }
        }

        public async Task SyncCompleteTransaction(Guid workTicketID, OfflineTransaction transaction)
        {
            try
            {
                var workTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(workTicketID);

                // Paid details from the local store are attached so the completed ticket is sent
                // with its payments.
                if (workTicket.Payment != null)
                {
                    var paidDetails = await DataManager.Instance.PaidDetailService.GetAllWithChildren(x => x.PaymentID == workTicket.Payment.ID);
                    if (paidDetails.Count > 0)
                    {
                        workTicket.Payment.PaidDetails = new List<PaidDetail>();
                        workTicket.Payment.PaidDetails = paidDetails;
                    }
                }
                await CompleteWorkTicket(workTicketID, transaction, workTicket, transaction.subEntity);
            }
            catch (Exception ex)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);

                // A failed completion is recorded under the "Save" type, not a type of its own.
                InsertFailedTransaction(workTicketID, "Save", transaction.UserAppointmentID);

                Common.PrintMessage("Sync Service:Save:Local Database:SyncSaveTransaction>> " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SyncService >> SyncCompleteTransaction" } });
            }
        }
        /// <summary>
        /// There is no catch here, so exceptions propagate to the caller and leave the queue item
        /// unchanged. A missing attachment throws on a delete request.
        /// </summary>
        private async Task UpdateAttachments(Guid workTicketID, OfflineTransaction transaction, Guid? entityID)
        {
            var attachment = await DataManager.Instance.TicketAttachmentsService.Get(x => x.ID == entityID);
            // The deletion is sent as an update that carries IsDeleted set to true.
            if (transaction.TransactionType == "DeleteAttachment")
            {
                attachment.IsDeleted = true;
            }

            var fileData = attachment?.ToAutoMap<FileData>();

            var isAttachmentSaved = await ViewModelLocator.Resolve<IWorkTicketAttachmentService>().UpdateWorkTicketAttachmentsAsync(fileData);
            // A null result counts as failure: the item is marked processed, saved back to the
            // queue and logged as failed.
            if (isAttachmentSaved == null)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);
                InsertFailedTransaction(workTicketID, transaction.TransactionType, transaction.UserAppointmentID);
            }
            else
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Delete(transaction);
            }
        }

        /// <summary>
        /// Paid totals, calculations and linked equipment are all loaded onto the ticket before it
        /// is sent, so the server receives the full offline state.
        /// </summary>
        private async Task CreateWorkTicket(Guid workTicketID, OfflineTransaction transaction, WorkTicket workTicket)
        {
            await GetTotalPaidsFromDB(workTicket);
            await PerformedCalculations(workTicket);
            await AttachItemLinkedEquipment(workTicket);
            // The ticket's appointment is replaced only by a non-null, non-empty ID from the
            // transaction.
            if (transaction.UserAppointmentID is Guid && transaction.UserAppointmentID != Guid.Empty)
            {
                workTicket.UserAppointmentId = (Guid)transaction.UserAppointmentID;
            }
            var savedTicket = await workTicketService.CreateWorkTicket(workTicket);
            // The top page is read once here. It decides which open screen gets a refresh message
            // in either outcome.
            var lastPage = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();

            if (savedTicket != null)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                // This matches only failure records stored under the literal "CreateWorkOrder",
                // such as those written by the catch in SyncCreateWorOrderTransaction. Removing it
                // stops a ticket that has now been created from still showing as failed.
                var failedTransactions = await DataManager.Instance.FailedTransactionService.Get(x => x.WorkTicketID == workTicket.ID && x.TransactionType == "CreateWorkOrder" && x.UserAppointmentID == transaction.UserAppointmentID);
                if (failedTransactions is object)
                {
                    await DataManager.Instance.FailedTransactionService.Delete(failedTransactions);
                }

                // The old copy and its children are deleted before the server's copy is saved, so
                // the local store holds only the returned version.
                var oldWorkticket = await DataManager.Instance.WorkTicketService.Get(workTicket.ID);
                if (oldWorkticket is object)
                {
                    await DataManager.Instance.WorkTicketService.DeleteWorkTicketWithChildren(oldWorkticket.ID);
                }
                await DataManager.Instance.WorkTicketService.Save(new List<WorkTicket> { savedTicket }, false, false);
                MessagingCenter.Send(this, "UpdateDashboardAfterEstimateConvert", true);
                if (lastPage is CustomerInfoView objCustomerInfoView)
                {
                    if (objCustomerInfoView.BindingContext is CustomerInfoViewModel objCustomerInfoViewModel)
                    {
                        // The customer screen is refreshed only when it is showing this same
                        // ticket.
                        if (objCustomerInfoViewModel.WorkOrderData?.ID == savedTicket?.ID)
                        {
                            WorkOrder objWorkOrter = new WorkOrder
                            {
                                WorkOrderMode = objCustomerInfoViewModel.Mode,
                                TicketID = savedTicket.ID,
                                WorkOrderType = WorkOrderType.WorkOrder,
                                JobSiteID = savedTicket.JobSite.ID
                            };
                            MessagingCenter.Send(this, "UpdateNewWorkOrderOnCustomerInfo", objWorkOrter);
                        }
                    }
                }
            }
            else
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);

                InsertFailedTransaction(workTicketID, ConstantVariables.OperationType.CreateWorkOrder, transaction.UserAppointmentID);
                // Only the dashboard is told about the failure, using the ticket ID.
                if (lastPage is DashboardView)
                {
                    MessagingCenter.Send(this, "UpdateTransactionStatus", workTicket.ID);
                }
            }
        }

        private async Task SaveWorkTicket(Guid workTicketID, OfflineTransaction transaction, WorkTicket workTicket, WorkOrderSubEntity subEntity)
        {
            await GetTotalPaidsFromDB(workTicket);
            await PerformedCalculations(workTicket);
            await AttachItemLinkedEquipment(workTicket);
            if (transaction.UserAppointmentID is Guid && transaction.UserAppointmentID != Guid.Empty)
            {
                workTicket.UserAppointmentId = (Guid)transaction.UserAppointmentID;
            }
            // The request always names WorkOrderSubEntity.Task, whatever the subEntity argument
            // is. The transaction's own subEntity only decides which local parts are refreshed
            // below.
            var savedTicket = await workTicketService.PutSubWorkTicketAsync(workTicket, ConstantVariables.OperationType.Save, WorkOrderSubEntity.Task);
            if (savedTicket?.Item1 != null)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                // This switches on the transaction's subEntity, not the subEntity parameter. Task
                // and WorkItem both refresh the task and work item parts together.
                switch (transaction.subEntity)
                {
                    case WorkOrderSubEntity.Task:
                    case WorkOrderSubEntity.WorkItem:
                        await DataManager.Instance.WorkTicketService.UpdateWorkTicketByEntity(savedTicket?.Item1, WorkOrderSubEntity.Task);
                        await DataManager.Instance.WorkTicketService.UpdateWorkTicketByEntity(savedTicket?.Item1, WorkOrderSubEntity.WorkItem);
                        break;
                    case WorkOrderSubEntity.Payment:
                        await DataManager.Instance.WorkTicketService.UpdateWorkOrderTotal(savedTicket?.Item1, WorkOrderSubEntity.Payment);
                        break;
                    case WorkOrderSubEntity.ReleaseBack:
                        await DataManager.Instance.WorkTicketService.UpdateWorkTicket(savedTicket?.Item1);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);

                InsertFailedTransaction(workTicketID, ConstantVariables.OperationType.Save, transaction.UserAppointmentID);
            }
        }

        /// <summary>
        /// All linked equipment is loaded once and then filtered per item. Items with no match keep
        /// whatever list they already had. workTicket.Items must not be null.
        /// </summary>
        public async Task AttachItemLinkedEquipment(WorkTicket workTicket)
        {
            List<ItemLinkedEquipment> equipmentPriceBookItemLiteList = await DataManager.Instance.ItemLinkedEquipmentService.Get();
            foreach (var item in workTicket.Items)
            {
                var EquipmentPriceBookItemLiteData = equipmentPriceBookItemLiteList.Where(x => x.WorkticketPriceBookItemID == item.ID);
                if (EquipmentPriceBookItemLiteData.Count() > 0)
                {
                    item.EquipmentPriceBookItemLites = EquipmentPriceBookItemLiteData.ToList();
                }
            }
        }

        public async Task AttachEstimateItemLinkedEquipment(List<EstimateItem> items)
        {
            List<EstimateItemLinkedEquipment> EstimateItemLinkedEquipmentsList = await DataManager.Instance.EstimateItemLinkedEquipments.Get();

            // A null item list does nothing.
            items?.ForEach(item =>
            {
                var EstimateItemLinkedEquipments = EstimateItemLinkedEquipmentsList?.Where(x => x.EstimatePriceBookItemID == item.ID);
                if (EstimateItemLinkedEquipments.Count() > 0)
                {
                    item.EquipmentPriceBookItemLites = EstimateItemLinkedEquipments.ToList();
                }
            });
        }

        /// <summary>
        /// Equipment that is missing locally counts as a failed edit.
        /// </summary>
        private async Task EditEquipment(Guid workTicketID, OfflineTransaction transaction, Guid? entityID)
        {
            bool isEquipmentUpdated = false;

            var equipment = await DataManager.Instance.EquipmentService.Get(entityID);
            if (equipment is object)
            {
                var warranties = await DataManager.Instance.EquipmentWarrantiesService.GetAllWithChildren(x => x.EquipmentID == equipment.ID);
                equipment.EquipmentWarranties = warranties;
                var savedEquipment = await ViewModelLocator.Resolve<IEquipmentService>().SaveJobsiteEquipmentAsync(equipment);
                isEquipmentUpdated = savedEquipment is object;
            }

            if (isEquipmentUpdated)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                // The update carried the equipment's current local state. Every other queued item
                // for the same entity is dropped along with this one.
                await DataManager.Instance.OfflineTransactionService.DeleteTransactionsWithEntityId(entityID);
                var lastPage = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
                if (lastPage is EquipmentsView)
                {
                    
                    MessagingCenter.Send(this, "UpdateEquipments", ViewModelLocator.Resolve<IConfigurationService>()?.WorkOrder);
                }
            }
            else
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);

                InsertFailedTransaction(workTicketID, "EditEquipment", transaction.UserAppointmentID);
            }
        }
        private async Task SaveEquipment(Guid workTicketID, OfflineTransaction transaction, Guid? entityID)
        {
            bool isEquipmentUpdated = false;

            var equipment = await DataManager.Instance.EquipmentService.Get(entityID);
            if (equipment is object)
            {
                var warranties = await DataManager.Instance.EquipmentWarrantiesService.GetAllWithChildren(x => x.EquipmentID == equipment.ID);
                equipment.EquipmentWarranties = warranties;
                // The equipment is sent with an empty ID. The returned record replaces the local
                // one keyed by entityID.
                equipment.ID = Guid.Empty;
                // From here on, equipment refers to the server's returned record, not the local
                // one.
                equipment = await ViewModelLocator.Resolve<IEquipmentService>().SaveJobsiteEquipmentAsync(equipment);
                isEquipmentUpdated = equipment is object;
            }

            if (isEquipmentUpdated)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                await DataManager.Instance.OfflineTransactionService.DeleteTransactionsWithEntityId(entityID);
                var equipmentFromDB = await DataManager.Instance.EquipmentService.Get(entityID);
                // Local store errors are only logged. The queue items are already gone, and the
                // screen is refreshed regardless.
                try
                {
                    if (equipmentFromDB is object)
                    {
                        // The old local record and its related records are removed before the
                        // returned one is saved.
                        await DataManager.Instance.EquipmentService.DeleteWithChildren(equipmentFromDB);
                        await DataManager.Instance.EquipmentService.DeleteRecordsBeforeUpdating(equipmentFromDB.ID);
                    }
                    await DataManager.Instance.EquipmentService.Save(new List<Equipment> { equipment });

                }
                catch (Exception ex)
                {
                    Common.PrintMessage("Save Equipment Transaction Updating:Local Database >> " + ex.Message);
                    LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SyncService >> SaveEquipment" } });
                }
                var lastPage = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
                
                if (lastPage is EquipmentsView)
                {
                    MessagingCenter.Send(this, "UpdateEquipments", ViewModelLocator.Resolve<IConfigurationService>()?.WorkOrder);
                }
            }
            else
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);

                InsertFailedTransaction(workTicketID, ConstantVariables.OperationType.AddEquipment, transaction.UserAppointmentID);
            }
        }
        /// <summary>
        /// Callers can't await this, so the failure record may be written after the caller has
        /// moved on, and an exception thrown here never reaches the caller's catch block. Estimate
        /// failures store the estimate ID with no UserAppointmentID; all other failures store the
        /// work ticket ID and the appointment ID.
        /// </summary>
        private async void InsertFailedTransaction(Guid entityId, string transactionType, Guid? userAppointmentID, bool isEstimate = false)
        {
            var failedTransaction = new FailedTransactions
            {
                datetime = DateTime.Now,
            };
            if (isEstimate)
            {
                failedTransaction.EstimateID = entityId;
            }
            else
            {
                failedTransaction.WorkTicketID = entityId;
                failedTransaction.UserAppointmentID = userAppointmentID;
            }

            failedTransaction.TransactionType = transactionType;

            await DataManager.Instance.FailedTransactionService.Save(failedTransaction);
        }
    }
}
