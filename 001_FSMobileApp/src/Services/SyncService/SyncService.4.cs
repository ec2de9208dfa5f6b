namespace FSMobileApp.Services.SyncService
{
    #region NameSpaces

    using FSMobileApp.Extension;
    using FSMobileApp.Models.Ticket;
    using FSMobileApp.Services.Configuration;
    using FSMobileApp.Services.DrivingDistance;
    using FSMobileApp.Services.Equipment;
    using FSMobileApp.Services.Estimate;
    using FSMobileApp.Services.Invoice;
    using FSMobileApp.Services.JobSite;
    using FSMobileApp.Services.Measurement;
    using FSMobileApp.Services.Order;
    using FSMobileApp.Services.PriceBookMasterItem;
    using FSMobileApp.Services.Ticket;
    using FSMobileApp.Services.UserAppointment;
    using FSMobileApp.Services.WorkOrder;
    using FSMobileApp.Services.WorkTicket;
    using FSMobileApp.ViewModels;
    using FSMobileApp.ViewModels.Base;
    using FSMobileApp.ViewModels.ReasonManagement;
    using FSMobileApp.ViewModels.Ticket;
    using FSMobileApp.ViewModels.WorkOrder;
    using FSMobileApp.Views;
    using EvleLio.Entity.FS;
    using EvleLio.Entity.FS.Base;
    using EvleLio.Entity.FS.Estimate;
    using EvleLio.PriceBookEntities.Entity.DTO;
    using EvleLio.PriceBookEntities.Entity.DTO.PriceBook;
    using EvleLio.Utils;
    using Microsoft.AppCenter.Crashes;
    using Syncfusion.SfPdfViewer.XForms;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using static FSMobileApp.ViewModels.Base.ConstantVariables;
    using WorkOrders = FSMobileApp.Models.Ticket;

    #endregion

    /// <summary>
    /// Sync service.
    /// </summary>
    public partial class SyncService : ISyncService
    {
        #region Get Total

        /// <summary>
        /// Gets the totals paids asynchronous from db.
        /// </summary>
        /// <returns>The totals paids asynchronous from db.</returns>
        /// <param name="WorkOrderData">Work order data.</param>
        public async Task GetTotalPaidsFromDB(WorkTicket WorkOrderData)
        {
            try
            {
                // This makes sure PaidDetails is non-null, so the Count and Sum below work when
                // the database holds no paid details.
                if (WorkOrderData?.Payment?.PaidDetails == null)
                {
                    WorkOrderData.Payment.PaidDetails = new List<PaidDetail>();
                }

                List<PaidDetail> PaidDetails = await DataManager.Instance.PaidDetailService.GetAllWithChildren(x => x.PaymentID == WorkOrderData.Payment.ID);
                // An empty result keeps whatever list was already on the payment.
                if (PaidDetails.Count > 0)
                {
                    WorkOrderData.Payment.PaidDetails = PaidDetails.ToAutoMap<List<PaidDetail>>(); ;
                }

                // Paid details of 40 and 60 give a TotalPaid of 100. An empty list gives 0.
                WorkOrderData.Payment.TotalPaid = WorkOrderData.Payment.PaidDetails.Count > 0 ? WorkOrderData.Payment.PaidDetails.Sum(x => x.Amount) : 0;
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Perform Calculations

        /// <summary>
        /// Performeds the calculations.
        /// </summary>
        /// <param name="WorkOrderData">Work order data.</param>
        /// <returns>The calculations.</returns>
        public async Task PerformedCalculations(WorkTicket WorkOrderData)
        {
            try
            {
                List<TicketItem> workTicketItems = await DataManager.Instance.FSTicketItemService.GetTicketItems(WorkOrderData.ID);
                WorkOrderData.WorkTicketItems = workTicketItems?.ToAutoMap<List<TicketItem>>();
                // The subtotal counts only approved, taxable lines, with negative prices counted
                // as zero. A missing or empty item list gives 0.
                WorkOrderData.Payment.Subtotal = Convert.ToDecimal(WorkOrderData.WorkTicketItems?.Where(x => x.IsApproved == true && x.IsTaxable == true)?.Sum(x => x.TotalPrice <= 0 ? 0 : x.TotalPrice));
                TicketDiscount discount = await DataManager.Instance.TicketDiscountService.GetDiscountOnTicketID(WorkOrderData.ID, false);
                double discountAmount = await CalculateNewDiscount(Convert.ToDouble(WorkOrderData.Payment.Subtotal), discount);
                // Tax receives the full item list and filters taxable lines itself, while the
                // discount above is based on the filtered subtotal.
                double TaxAmount = await CalculateTaxV2(WorkOrderData, discount, WorkOrderData.WorkTicketItems);
                WorkOrderData.Payment.Discount = Convert.ToDecimal(discountAmount);
                WorkOrderData.Payment.Tax = Convert.ToDecimal(TaxAmount);
                // Total = subtotal + tax - discount. For example, 200 + 16 - 20 = 196, and with 50
                // already paid, TotalDue below is 146. TotalPaid must already be loaded on
                // WorkOrderData, because it is not refreshed before these lines.
                WorkOrderData.Payment.Total = Convert.ToDecimal((Convert.ToDouble(WorkOrderData.Payment.Subtotal) + TaxAmount) - discountAmount);
                WorkOrderData.Payment.TotalDue = Convert.ToDecimal((Convert.ToDouble(WorkOrderData.Payment.Subtotal) + TaxAmount) - discountAmount - Convert.ToDouble(WorkOrderData.Payment.TotalPaid));
                WorkOrderData.Payment.LastUpdatedOn = DateTime.Now.ToUniversalTime();
                // The payment is persisted before the ticket is saved and read back below.
                await DataManager.Instance.PaymentService.Save(new List<Payment>() { WorkOrderData.Payment.ToAutoMap<Payment>() });

                // Updating Changes in WorkTicket and reloading Work Ticket from Local DB
                await ViewModelLocator.Resolve<IWorkTicketService>().SaveWorkTicketAsync(WorkOrderData.ToAutoMap<WorkTicket>());

                List<WorkTicket> workTicketLite = await DataManager.Instance.WorkTicketService.GetAllWithChildren(x => x.ID == WorkOrderData.ID);
                List<WorkTicket> _workTicket = workTicketLite?.ToAutoMap<List<WorkTicket>>();
                // The reloaded copy gets TotalPaid recomputed from its stored paid details before
                // it is raised to listeners.
                if (_workTicket.Count > 0)
                    await GetTotalPaidsFromDB(_workTicket.FirstOrDefault());

                WorkOrder WorkOrderData1 = ViewModelLocator.Resolve<IWorkOrderService>().WorkOrderData;

                // Raise the event about what happened during sync.
                await ViewModelLocator.Resolve<IWorkTicketService>().RaiseLockAndSyncCompleted(new LockAndSyncEventArgs(_workTicket.FirstOrDefault(), WorkOrderData1?.UserInfo?.ID));

                await ViewModelLocator.Resolve<IWorkOrderService>().RaiseLockAndSyncCompleted(new LockAndSyncEventArgs(WorkOrderData, WorkOrderData1?.UserInfo?.ID, true));
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Calculate Discounts

        /// <summary>
        /// Calculates the new discount.
        /// </summary>
        /// <returns>The new discount.</returns>
        /// <param name="TotalApprovedPrice">Total approved price.</param>
        /// <param name="discount">Discount.</param>
        public static async Task<double> CalculateNewDiscount(double TotalApprovedPrice, TicketDiscount discount)
        {
            int percentageValue = 100;

            if (discount != null)
            {
                decimal discountAmount = default;
                var discountType = await DataManager.Instance.CodeTypeSystemService.Get(x => x.ID == discount.TypeID);
                // A flat dollar amount is applied only when the price is positive. At 0 or below,
                // discountAmount stays 0.
                if (discountType?.Code == "dollar" && TotalApprovedPrice > 0)
                {
                    discountAmount = Convert.ToDecimal(discount?.Amount);
                }
                else if (discountType?.Code != "dollar")
                {
                    discountAmount = Convert.ToDecimal(Convert.ToDecimal(TotalApprovedPrice) * discount?.Amount / percentageValue);
                }

                return Convert.ToDouble(discountAmount);
            }

            // No discount record means no discount.
            return 0;
        }

        #endregion

        #region Calculate Tax

        /// <summary>
        /// Calculates the tax.
        /// </summary>
        /// <returns>The tax.</returns>
        /// <param name="WorkOrderData">Work order data.</param>
        /// <param name="discount">Discount.</param>
        /// <param name="workTicketItems">Work ticket items.</param>
        public static async Task<double> CalculateTax(WorkTicket WorkOrderData, TicketDiscount discount, List<TicketItem> workTicketItems)
        {
            TaxGroup taxGroupDTO = new TaxGroup();
            CodeTypeSystem discountType = new CodeTypeSystem();

            // Getting tax group by id using call to local database
            try
            {
                taxGroupDTO = await DataManager.Instance.TaxGroupService.GetWithChildren(WorkOrderData?.Payment?.TaxGroupID);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("Sequence contains no elements: " + ex.Message);
            }

            // Getting discount code type for calculating discount Tax
            if (discount != null)
            {
                discountType = await DataManager.Instance.CodeTypeSystemService.Get(x => x.ID == discount.TypeID);
            }

            double NetTaxable = 0;
            double groupTax = Convert.ToDouble(taxGroupDTO?.GroupTax);

            // Only the code "dollar" means a flat amount. A missing discount, or any other code,
            // takes the percentage branch, where a null amount gives zero discount.
            if (discountType?.Code == "dollar")
            {
                double positiveApprovedLines = Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice > 0 ? x.TotalPrice : 0));
                // The flat discount is spread over the positive lines by their share of the
                // positive total. A divisor of 1 is used when no line is positive so the division
                // never hits zero. For example, lines of 300 and 100 with a 40 discount take 30
                // and 10.
                positiveApprovedLines = Math.Abs(positiveApprovedLines) > 0 ? positiveApprovedLines : 1;
                workTicketItems?.ForEach(obj =>
                {
                    var discountVal = Convert.ToDouble(obj.TotalPrice > 0 ? discount?.Amount : 0);
                    var discAmt = (Convert.ToDouble(obj.TotalPrice) / positiveApprovedLines) * discountVal;

                    // Non-taxable lines still absorb their share of the discount but add nothing
                    // here. Negative lines get no share and lower NetTaxable by their full price.
                    // With both example lines taxable, this gives 270 + 90 = 360.
                    if (obj.IsTaxable)
                    {
                        NetTaxable += Convert.ToDouble(obj.TotalPrice) - discAmt;
                    }
                });
            }
            else if (discountType?.Code != "dollar")
            {
                double positiveApprovedLines = Math.Abs(Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice > 0 ? x.TotalPrice : 0)));
                workTicketItems?.ForEach(obj =>
                {
                    int percentageValue = 100;
                    var discountVal = Convert.ToDouble(obj.TotalPrice > 0 ? (discount?.Amount / percentageValue) : 0);
                    var unitTot = Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice));
                    // When no line is negative, unitTot equals positiveApprovedLines, so a line's
                    // share reduces to price times rate: a 300 line at 10% gives 30. Negative
                    // lines make unitTot smaller, which scales every positive line's share down by
                    // the same factor.
                    var discAmt = (Convert.ToDouble(obj.TotalPrice) / positiveApprovedLines) * discountVal * unitTot;
                    // If no line is positive, positiveApprovedLines is 0 and the division yields
                    // NaN, which is taken here as no discount.
                    discAmt = Double.IsNaN(discAmt) ? 0 : TruncateExtension.TruncateDouble(discAmt, 2);

                    if (obj.IsTaxable)
                    {
                        NetTaxable += Convert.ToDouble(obj.TotalPrice) - discAmt;
                    }
                });
            }

            // NetTaxable is written into the payment as well as returned, so calling this for the
            // tax alone still changes the ticket.
            WorkOrderData.Payment.NetTaxable = Convert.ToDecimal(NetTaxable);

            // GroupTax is applied as a percentage: a NetTaxable of 360 at 8 gives 28.8.
            return NetTaxable * groupTax / 100;
        }

        /// <summary>
        /// Calculates the tax v2.
        /// </summary>
        /// <returns>The tax v2.</returns>
        /// <param name="WorkOrderData">Work order data.</param>
        /// <param name="discount">Discount.</param>
        /// <param name="workTicketItems">Work ticket items.</param>
        public static async Task<double> CalculateTaxV2(WorkTicket WorkOrderData, TicketDiscount discount, List<TicketItem> workTicketItems)
        {
            TaxGroup taxGroupDTO = default;

            // Getting tax group by id using call to local database
            try
            {
                taxGroupDTO = await DataManager.Instance.TaxGroupService.GetWithChildren(WorkOrderData?.Payment?.TaxGroupID);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("Sequence contains no elements: " + ex.Message);
            }

            // Getting discount code type for calculating discount Tax
            CodeTypeSystem discountType =
                discount != null ? await DataManager.Instance.CodeTypeSystemService.Get(x => x.ID == discount.TypeID) : null;

            double NetTaxable = 0;
            double groupTax = Convert.ToDouble(taxGroupDTO?.GroupTax);
            // The loop runs on a pool thread. NetTaxable is read only after the await, so it holds
            // the finished sum.
            await Task.Run(() =>
            {
                // Only "dollar" is a flat amount. A null discount falls to the percentage branch,
                // where a null Amount makes every share zero.
                if (discountType?.Code == "dollar")
                {
                    double positiveApprovedLines = Math.Abs(Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice > 0 ? x.TotalPrice : 0)));
                    // The flat discount is spread over the positive lines by price share. If no
                    // line is positive, the divisor becomes 1 to avoid dividing by zero. Lines of
                    // 300 and 100 with a 40 discount take 30 and 10.
                    positiveApprovedLines = Math.Abs(positiveApprovedLines) > 0 ? positiveApprovedLines : 1;

                    foreach (var obj in workTicketItems)
                    {
                        double discountVal = Convert.ToDouble(obj.TotalPrice > 0 ? discount?.Amount : 0);
                        double discAmt = Convert.ToDouble(obj.TotalPrice) / positiveApprovedLines * discountVal;
                        // Non-taxable lines absorb a discount share without adding to NetTaxable.
                        // Negative taxable lines subtract their full price.
                        if (obj.IsTaxable)
                        {
                            NetTaxable += Convert.ToDouble(obj.TotalPrice) - discAmt;
                        }
                    }
                }
                else if (discountType?.Code != "dollar")
                {
                    double positiveApprovedLines = Math.Abs(Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice > 0 ? x.TotalPrice : 0)));
                    foreach (var obj in workTicketItems)
                    {
                        int percentageValue = 100;
                        double discountVal = Convert.ToDouble(obj.TotalPrice > 0 ? (discount?.Amount / percentageValue) : 0);
                        double unitTot = Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice));
                        // Same formula as CalculateTax. With no negative lines, unitTot equals
                        // positiveApprovedLines, so a 300 line at 10% takes 30. Negative lines
                        // shrink every positive line's share.
                        double discAmt = Convert.ToDouble(obj.TotalPrice) / positiveApprovedLines * discountVal * unitTot;

                        // NaN arises only when no line is positive (division by zero). It is
                        // treated as no discount.
                        discAmt = double.IsNaN(discAmt) ? 0 : TruncateExtension.TruncateDouble(discAmt, 2);
                        if (obj.IsTaxable)
                        {
                            NetTaxable += Convert.ToDouble(obj.TotalPrice) - discAmt;
                        }
                    }
                }
            });


            // NetTaxable is stored on the payment as a side effect, not only returned.
            WorkOrderData.Payment.NetTaxable = Convert.ToDecimal(NetTaxable);

            // GroupTax is a percentage: 360 at 8 gives 28.8. If the tax group lookup fails,
            // taxGroupDTO stays null, groupTax is 0 and no tax is charged.
            return NetTaxable * groupTax / 100;
        }

        #endregion

        #region Save Calls

        #region Decline Estimate

        /// <summary>
        /// Decline the estimate.
        /// </summary>
        /// <returns>The estimate.</returns>
        /// <param name="workTicketID">Work ticket I.</param>
        /// <param name="transaction">Transaction.</param>
        /// <param name="entityID">Entity I.</param>
        private async Task DeclineEstimate(Guid workTicketID, OfflineTransaction transaction, Guid? entityID)
        {
            // Get record from local Database
            Estimate estimate = await DataManager.Instance.EstimateService.Get(x => x.ID == entityID);
            bool isDeclined = false;

            // An estimate missing from the local database counts as a failed sync.
            if (estimate != null)
            {
                isDeclined = await ViewModelLocator.Resolve<IEstimateService>().DeclineEstimate(estimate.ID);
            }

            if (isDeclined)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Delete(transaction);

                // Remove all transactions related to this estimate
                await DataManager.Instance.OfflineTransactionService.DeleteTransactionsWithEntityId(entityID);

                // Updating Estimate status locally in case of successful sync
                try
                {
                    var declinedStatus = await DataManager.Instance.EstimateService.GetEstimateStatus("Declined");
                    if (declinedStatus != null)
                    {
                        await DataManager.Instance.EstimateService.UpdateEstimateStatusLocally(declinedStatus.ID, declinedStatus.Code, estimate.ID);
                    }
                }
                catch (Exception ex)
                {
                    Common.PrintMessage("Decline Estimate Transaction Updating:Local Database >> " + ex.Message);
                    LoggerService.ACTrackError(ex, new Dictionary<string, string>()
                    {
                        { "Method", "SyncService >> Decline Estimate" },
                    });
                }

                var currentPage = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
                // Estimates are refreshed only when the estimates list is the topmost page.
                if (currentPage is EstimatesView)
                {
                    MessagingCenter.Send(this,
                                    "UpdateEstimates",
                                    new Tuple<WorkOrders.WorkOrder, bool, bool, Guid>(
                                        ViewModelLocator.Resolve<IConfigurationService>().WorkOrder,
                                        ViewModelBase.GlobalUserAppointment?.IsHelper ?? false,
                                        false,ViewModelLocator.Resolve<IConfigurationService>().WorkOrder.TicketID)
                                    );
                }
            }
            else
            {
                // On failure, the transaction is kept and marked processed, and a failed-operation
                // record is added for the work ticket.
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);
                InsertFailedTransaction(workTicketID, OperationType.DeclineEstimate, transaction.UserAppointmentID);
            }
        }

        #endregion

        #region Complete Estimate

        /// <summary>
        /// Completes the estimate.
        /// </summary>
        /// <returns>The estimate.</returns>
        /// <param name="workTicketID">Work ticket I.</param>
        /// <param name="transaction">Transaction.</param>
        /// <param name="entityID">Entity I.</param>
        private async Task CompleteEstimate(Guid workTicketID, OfflineTransaction transaction, Guid? entityID)
        {
            // Get record from local Database
            Estimate estimate = await DataManager.Instance.EstimateService.Get(x => x.ID == entityID);
            bool isCompleted = false;

            // An estimate missing locally counts as failure. On success, no local status is
            // changed here.
            if (estimate != null)
            {
                isCompleted = await ViewModelLocator.Resolve<IEstimateService>().CompleteEstimate(estimate.ID);
            }

            if (isCompleted)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Delete(transaction);

                // Remove all transactions related to this estimate
                await DataManager.Instance.OfflineTransactionService.DeleteTransactionsWithEntityId(entityID);
            }
            else
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);
                InsertFailedTransaction(workTicketID, OperationType.CompleteEstimate, transaction.UserAppointmentID);
            }
        }

        #endregion

        #region Save Estimate

        /// <summary>
        /// Saves the estimate.
        /// </summary>
        /// <returns>The estimate.</returns>
        /// <param name="workTicketID">Work ticket.</param>
        /// <param name="transaction">Transaction.</param>
        /// <param name="entityID">Entity I.</param>
        private async Task SaveEstimate(Guid workTicketID, OfflineTransaction transaction, Guid? entityID)
        {
            // Get record from local Database
            Estimate estimate = await DataManager.Instance.EstimateService.GetEstimateWithOptions(entityID);
            bool Saved = false;

            if (estimate != null)
            {
                // Price-book attachments are removed from each option before the estimate is sent.
                estimate.Options?.ForEach(async option =>
                {
                    option.Attachments = option.Attachments?.Where(x => x.IsPriceBook == false)?.ToList();
                    await AttachEstimateItemLinkedEquipment(option.Items);
                });
                var result = await ViewModelLocator.Resolve<IEstimateService>()
                    .SaveEstimateOnServer(estimate);
                estimate = result?.Item1;
                // Success means the server returned an estimate. From here on, estimate is the
                // server's copy.
                Saved = estimate != null;
            }

            // checking if save operation was successful
            if (Saved)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Delete(transaction);

                // Remove all transactions related to this estimate
                await DataManager.Instance.OfflineTransactionService.DeleteTransactionsWithEntityId(entityID);

                // checking if created estimate is in offline mode
                if (transaction.TransactionType == "AddEstimate")
                {
                    var estimateFromDB = await DataManager.Instance.EstimateService.GetWithChildren(entityID);
                    var estimateLite = await DataManager.Instance.EstimateLiteService.Get(entityID);
                    try
                    {
                        // deleting record from local DB which was offline
                        if (estimateFromDB != null)
                        {
                            await DataManager.Instance.EstimateService.DeleteWithChildren(estimateFromDB);
                        }
                        if (estimateLite != null)
                        {
                            await DataManager.Instance.EstimateLiteService.DeleteWithChildren(estimateLite);
                        }
                        estimate.Status =
                        await ViewModelLocator.Resolve<IEstimateService>()?.GetEstimateStatusCode(estimate.StatusID);
                        var estimateLiteFromEstimate = ViewModelLocator.Resolve<IEstimateService>()?.
                            ConvertToEstimateLite(estimate, ViewModelLocator.Resolve<IConfigurationService>().UserInfo.ID,
                                estimate.OriginWorkTicketID, estimateLite?.AssignedUserID, true);

                        await DataManager.Instance.EstimateService.Save(new List<Estimate> { estimate });
                        await DataManager.Instance.EstimateLiteService.SaveEstimateLite(estimateLiteFromEstimate,
                            estimate.JobSite.ID);
                    }
                    catch (Exception ex)
                    {
                        Common.PrintMessage("Save Estimate Transaction Updating:Local Database >> " + ex.Message);
                        LoggerService.ACTrackError(ex, new Dictionary<string, string>()
                        {
                            { "Method", "SyncService >> SaveEstimate" },
                        });
                    }
                }

                var currentPage = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
                // Only the first EstimatesView found anywhere in the stack gets a message. The
                // last tuple item is JobSiteID when that view is in job-site mode, otherwise
                // TicketID.
                for (int i = 0; i < Application.Current.MainPage?.Navigation?.NavigationStack?.Count; i++)
                {
                    var page = Application.Current.MainPage?.Navigation?.NavigationStack[i];
                    if (page is EstimatesView
                        && page?.BindingContext is EstimatesViewModel viewModel
                    )
                    {
                        MessagingCenter.Send(this,
                            "UpdateEstimates",
                            new Tuple<WorkOrders.WorkOrder, bool, bool, Guid>(
                                ViewModelLocator.Resolve<IConfigurationService>()?.WorkOrder,
                                    ViewModelBase.GlobalUserAppointment?.IsHelper ?? false, viewModel?.IsJobSite ?? false,
                                    viewModel.IsJobSite ? ViewModelLocator.Resolve<IConfigurationService>().WorkOrder.JobSiteID:ViewModelLocator.Resolve<IConfigurationService>().WorkOrder.TicketID)
                        );
                        break;
                    }
                }


                // The option page is refreshed only when it is topmost and shows this same
                // estimate.
                if (currentPage is EstimateOptionView view
                    && view?.BindingContext is EstimateOptionViewModel viewModelOption
                    && viewModelOption?.Estimate?.ID == estimate.ID
                )
                {
                    viewModelOption.UpdateEstimatePageOnSyncSuccess(estimate);
                }
            }
            else
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);
                // Only these four types record a failed operation. Any other type is just saved
                // back as processed.
                switch (transaction.TransactionType)
                {
                    case "AddEstimate":
                        InsertFailedTransaction(workTicketID, OperationType.AddEstimate, transaction.UserAppointmentID);
                        break;
                    case "EditEstimate":
                        InsertFailedTransaction(workTicketID, OperationType.EditEstimate, transaction.UserAppointmentID);
                        break;
                    case "UndoApproveEstimate":
                        InsertFailedTransaction(workTicketID, "UndoApproveEstimate",
                            transaction.UserAppointmentID);
                        break;
                    case "UndoDeclinedEstimate":
                        InsertFailedTransaction(workTicketID, "UndoDeclinedEstimate",
                            transaction.UserAppointmentID);
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion

        #region Save Estimate Attachments

        /// <summary>
        /// Saves the estimate attachments.
        /// </summary>
        /// <returns>The estimate attachments.</returns>
        /// <param name="estimateOptionID">Estimat option I.</param>
        /// <param name="transaction">Transaction.</param>
        private async Task SaveEstimateAttachments(Guid estimateOptionID, OfflineTransaction transaction)
        {
            try
            {
                // Getting records from our local database
                List<OfflineAttachments> listAttachments = await DataManager.Instance.OfflineAttachmentsService.GetAllWithChildren(x => x.WorkTicketID == estimateOptionID);
                ObservableCollection<FileData> attachmentfiles = listAttachments.ToAutoMap<ObservableCollection<FileData>>();
                // When nothing is pending, the transaction is treated as done and removed.
                if (listAttachments?.Count == 0 || attachmentfiles.Count == 0)
                {
                    transaction.IsProcessed = true;
                    await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                    return;
                }

                attachmentfiles?.ForEach(x => x.IsOffline = false);

                // Saving record to local and remote DB
                bool attachmentsSaved = false;
                // One upload is made per Description, with the group key passed as the
                // description.
                var attachmentGroups = attachmentfiles.GroupBy(x => x.Description);
                foreach (var attachmentGroup in attachmentGroups)
                {
                    attachmentsSaved = await ViewModelLocator.Resolve<IEstimateService>()
                        .SaveEstimateAttachments(attachmentGroup.ToList(), estimateOptionID, attachmentGroup.Key);
                    if (attachmentsSaved)
                    {
                        // The first successful group deletes all offline attachments of the
                        // option. Later groups still upload from the in-memory list.
                        await DataManager.Instance.OfflineAttachmentsService.DeleteAttachmentsOfWorkTicket(estimateOptionID);
                    }
                }

                // The flag holds the result of the last group only.
                if (attachmentsSaved)
                {
                    transaction.IsProcessed = true;
                    await DataManager.Instance.OfflineTransactionService.Delete(transaction);

                    // Deleting existing records from attachment table
                    foreach (var fileData in attachmentfiles)
                    {
                        // The selection flag is copied to every local attachment row with the same
                        // file name before the uploaded row is deleted.
                        await UpdateSelectedAttachment(fileData);
                        await DataManager.Instance.EstimateAttachmentService.DeleteEstimateAttachments(fileData.ID, fileData.EstimateOptionID);
                    }
                }
                else
                {
                    transaction.IsProcessed = true;
                    await DataManager.Instance.OfflineTransactionService.Save(transaction);
                    InsertFailedTransaction(estimateOptionID, "SaveEstimateAttachments", transaction.UserAppointmentID);
                }
            }
            catch (Exception ex)
            {
                // Any exception counts as a failed sync and is recorded the same way as a rejected
                // upload.
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);
                InsertFailedTransaction(estimateOptionID, "SaveEstimateAttachments", transaction.UserAppointmentID);
                Common.PrintMessage("Sync Service:Save:Local Database:SaveEstimateAttachments >> " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string>()
                {
                    { "Method", "SyncService >> SaveEstimateAttachments" },
                });
            }
        }

        /// <summary>
        /// Updates the selected attachment.
        /// </summary>
        /// <returns>The selected attachment.</returns>
        /// <param name="fileData">File data.</param>
        private static async Task UpdateSelectedAttachment(FileData fileData)
        {
            List<EstimateAttachment> estimateAttachments = await DataManager.Instance.EstimateAttachmentService.GetAllWithChildren(x => x.FileName == fileData.FileName);
            if (estimateAttachments?.Count > 0)
            {
                foreach (var item in estimateAttachments)
                {
                    item.IsSelected = fileData.IsSelected;
                    await DataManager.Instance.EstimateAttachmentService.UpdateIsSelected(item.IsSelected, item.FileName, item.ID);
                }
            }
        }

        /// <summary>
        /// Updates the estimate attachments.
        /// </summary>
        /// <returns>The estimate attachments.</returns>
        /// <param name="estimateOptionID">Estimate option I.</param>
        /// <param name="transaction">Transaction.</param>
        /// <param name="entityID">Entity I.</param>
        private async Task UpdateEstimateAttachments(Guid estimateOptionID, OfflineTransaction transaction, Guid? entityID)
        {
            // Getting data record from attachment lite
            EstimateAttachment eA = await DataManager.Instance.EstimateAttachmentService.Get(x => x.ID == entityID);

            // This generic method is called for updating attachment description and deletion
            if (transaction.TransactionType == "DeleteEstimateAttachment")
            {
                // A deletion is sent as an update with IsDeleted set. It is set before mapping so
                // the flag carries into the FileData.
                eA.IsDeleted = true;
            }

            // Mapping to FileData class
            FileData eAModel = eA != null ? eA.ToAutoMap<FileData>() : null;

            // Making api call to update record in remote database
            if (await ViewModelLocator.Resolve<IEstimateService>().UpdateEstimateAttachmentsAsync(eAModel) == null)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);
                InsertFailedTransaction(estimateOptionID, transaction.TransactionType, transaction.UserAppointmentID);
            }
            else
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Delete(transaction);
            }
        }

        #endregion

        #endregion
    }
}
