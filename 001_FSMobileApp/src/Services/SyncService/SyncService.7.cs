using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FSMobileApp.Extension;
using FSMobileApp.Models;
using FSMobileApp.Models.Settings;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Repositories;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using EvleLio.DatabaseService.FS;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using Telerik.XamarinForms.DataControls.ListView.GroupFilterStrategies;
using Xamarin.Essentials;
using Xamarin.Forms;
using Utils = EvleLio.Utils;

namespace FSMobileApp.Services.SyncService
{
    public partial class SyncService : ISyncService
    {
        #region Public method

        /// <summary>
        /// This function will sync WorkTicket
        /// </summary>
        public async Task SyncCompleteWorkTicketInfoAsync(WorkTicket workTicket, OfflineTransaction transaction, Utils.WorkOrderSubEntity subEntity, Guid workTicketID)
        {
            // Paid totals, then derived amounts, then linked equipment are set on the ticket
            // before it is sent, so the server receives the computed values.
            await GetTotalPaidsFromDB(workTicket);
            await PerformedCalculations(workTicket);
            await AttachItemLinkedEquipment(workTicket);

            // The top page is read once and later decides whether the dashboard is messaged.
            var item = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
            // The appointment ID is copied only when it is present and not empty.
            if (transaction.UserAppointmentID != null && transaction.UserAppointmentID != Guid.Empty)
            {
                workTicket.UserAppointmentId = transaction.UserAppointmentID.Value;
            }
            var res = await workTicketService.PutSubWorkTicketAsync(workTicket, ConstantVariables.OperationType.Complete, subEntity);

            // A null result or a null ticket in it both count as a failure.
            if (res?.Item1 != null)
            {
                transaction.IsProcessed = true;
                // The queued transaction and any "Complete" failures for this ticket and
                // appointment are removed together.
                await Utils.DataManager.Instance.OfflineTransactionService.Delete(transaction);
                var lstFailedTransactions = await Utils.DataManager.Instance.FailedTransactionService.Get(x =>
                    x.WorkTicketID == workTicket.ID && x.TransactionType == "Complete" && x.UserAppointmentID == transaction.UserAppointmentID);
                if (lstFailedTransactions != null)
                {
                    await Utils.DataManager.Instance.FailedTransactionService.Delete(lstFailedTransactions);
                }
                // The local copy is replaced with the ticket the server returned.
                await Utils.DataManager.Instance.WorkTicketService.UpdateWorkTicket(res.Item1, false);
                if (item is DashboardView)
                {
                    var appointment = workTicket?.UserAppointments?.FirstOrDefault(x => x.ID == transaction.UserAppointmentID);
                    MessagingCenter.Send(this, "UpdateDashboardAfterSync", new Tuple<Guid, Guid, string>(workTicket.ID, transaction.UserAppointmentID.Value, appointment?.AppointmentType));
                }
            }
            else
            {
                // On failure the transaction is marked processed and kept, and a failure record is
                // added.
                transaction.IsProcessed = true;
                await Utils.DataManager.Instance.OfflineTransactionService.Save(transaction);
                InsertFailedTransaction(workTicketID, ConstantVariables.OperationType.Complete, transaction.UserAppointmentID);

                var materialsRequireds = new List<MaterialsRequired>();
                var materialItems =
                    await Utils.DataManager.Instance.WorkTicketService.GetWorkTicketMaterialItemByTicketID(
                        workTicket.ID);

                if (materialItems != null)
                {
                    materialsRequireds =
                        materialItems.Item1.ToAutoMap<List<MaterialsRequired>>().ToList();
                }
               

                // Inventory is reverted only when the ticket has material items.
                if (materialsRequireds?.Count > 0)
                {
                    await Utility.UpdateOrRevertInventoryInFS_IM(materialsRequireds, true);
                }
                if (item is DashboardView)
                {
                    MessagingCenter.Send(this, "UpdateTransactionStatus", workTicket.ID );
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Calculate Net Taxable and Payment
        /// </summary>
        private async Task PerformedCalculations(WorkTicket WorkOrderData)
        {
            // If Items is null, Convert.ToDecimal turns the null sum into 0.
            WorkOrderData.Payment.TotalApprovedPrice = Convert.ToDecimal(WorkOrderData?.Items?.Sum(x => x.TotalPrice));
            WorkOrderData.Payment.NetTaxable = Convert.ToDecimal(WorkOrderData?.Items?.Where(x => x.IsTaxable).Sum(x => x.TotalPrice));
            WorkOrderData.Payment.TotalDiscount = Convert.ToDecimal(await CalculateNewDiscount(Convert.ToDouble(WorkOrderData?.Payment?.TotalApprovedPrice), WorkOrderData?.Discount));
            WorkOrderData.Payment.TaxedAmount = Convert.ToDecimal(await CalculateTaxV2(WorkOrderData, WorkOrderData?.Discount, WorkOrderData.Items));
        }

        private async Task<double> CalculateNewDiscount(double amount, TicketDiscount discount, WorkTicket WorkOrderData, List<TicketItem> workTicketItems)
        {
            double netDiscount = 0.0;
            double discAmount = 0.0;
            TaxGroup lTaxGroup = new TaxGroup();
            try
            {
                lTaxGroup = await DataManager.Instance.TaxGroupService.GetWithChildren(WorkOrderData?.Payment?.TaxGroupID);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("Sequence contains no elements: " + ex.Message);
            }
            CodeTypeSystem codeTypeSystem = null;
            if (discount != null)
            {
                codeTypeSystem = await DataManager.Instance.CodeTypeSystemService.Get(x => x.ID == discount.TypeID);
            }
            else
            {
                codeTypeSystem = new CodeTypeSystem();
            }
            double discountValue = 0.0;
            double groupTax = Convert.ToDouble(lTaxGroup?.GroupTax);
            // Negative lines are left out of the total, but the taxable sum below keeps them.
            double totalPrice = Math.Abs(Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice > 0 ? x.TotalPrice : 0)));
            double totalTaxableAmount = Convert.ToDouble(workTicketItems.Where(i => i.IsTaxable).Sum(i => i.TotalPrice));
            // With no discount or an unknown code, discountValue stays 0 and the whole taxable
            // amount is taxed.
            switch (codeTypeSystem?.Code)
            {
                case "dollar":
                    discountValue = Convert.ToDouble(discount.Amount);
                    break;
                case "percent":
                    var amountWithoutDiscount = Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice));
                    discountValue = Math.Round(Convert.ToDouble(discount.Amount) / 100 * amountWithoutDiscount, 2);
                    break;
            }
            // The discount is spread by taxable share: total 200, taxable 150, discount 20 gives
            // 150 - 15 = 135.
            netDiscount = discountValue > 0 ? totalTaxableAmount - Math.Round(discountValue * (totalTaxableAmount) / (totalPrice), 2) : (totalTaxableAmount) ;
            // Net taxable is written to the ticket as well as feeding the returned tax.
            WorkOrderData.Payment.NetTaxable = Convert.ToDecimal(netDiscount);
            // At a group rate of 8, 135 gives 10.8.
            discAmount = netDiscount * groupTax / 100;
            return discAmount;
        }

        #endregion
    }
}
