/*
 * Tests of the local data layer through DataManager, each run inside AppFixture.OnMain so the
 * calls happen on the app's main thread. Each test builds records with fresh IDs, saves them, and
 * reads them back through the same services. This lets them share the app's database with the
 * other tests without matching each other's rows. They check which appointments are listed, that
 * child rows follow their parent, per-type sync dates, the clearing of queued transactions, and
 * that one discount is kept per estimate option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using Xunit;

namespace FSMobileApp.Tests
{
    /// <summary>Runs on the app's main thread, as the app's own calls to the data layer do.</summary>
    [Collection("app")]
    public class DataLayerTests
    {
        /// <summary>
        /// A work order for the given user with a payment, a contact, one item, and one appointment
        /// today from 09:30 to 11:00 with the given sub-status.
        /// </summary>
        private static WorkTicket NewTicket(Guid userId, string subStatus) => new WorkTicket
        {
            ID = Guid.NewGuid(),
            TicketNumber = "WO-" + Guid.NewGuid().ToString("N").Substring(0, 6),
            Payment = new Payment { ID = Guid.NewGuid() },
            Contact = new Contact { ID = Guid.NewGuid(), FirstName = "Ann" },
            Items = new List<TicketItem> { new TicketItem { ID = Guid.NewGuid(), Description = "Tune-up", Price = 80, Quantity = 1 } },
            UserAppointments = new List<UserAppointment>
            {
                new UserAppointment
                {
                    ID = Guid.NewGuid(), Status = "open", SubStatus = subStatus, AppointmentDate = DateTime.Today,
                    StartTime = "09:30:00", EndTime = "11:00:00", User = new AppointmentUser { ID = userId, FirstName = "Tech" }
                }
            }
        };

        /// <summary>
        /// Reads back by technician: the saved order comes with its item, payment and contact.
        /// </summary>
        [Fact]
        public void TodaysWorkOrderIsReadBackWithItsChildrenForItsTechnician() => AppFixture.OnMain(async () =>
        {
            var userId = Guid.NewGuid();
            var ticket = NewTicket(userId, "dispatched");
            await DataManager.Instance.WorkTicketService.Save(new List<WorkTicket> { ticket });

            var mine = await DataManager.Instance.WorkTicketService.GetAllTicketWithChildren(userId);
            var loaded = Assert.Single(mine);
            Assert.Equal(ticket.ID, loaded.ID);
            Assert.Equal("Tune-up", Assert.Single(loaded.Items).Description);
            Assert.Equal(ticket.Payment.ID, loaded.Payment.ID);
            Assert.Equal("Ann", loaded.Contact.FirstName);
            // The dispatched start is today plus the appointment's StartTime: 09:30:00 gives today
            // plus 9.5 hours.
            Assert.Equal(DateTime.Today.AddHours(9.5), loaded.DispatchedStartDate);

            // A user with no saved work gets an empty list.
            Assert.Empty(await DataManager.Instance.WorkTicketService.GetAllTicketWithChildren(Guid.NewGuid()));
        });

        /// <summary>
        /// Of two orders for one user, only the working one is listed; the completed one is left
        /// out.
        /// </summary>
        [Fact]
        public void OnlyOpenDispatchedReceivedOrWorkingAppointmentsAreListed() => AppFixture.OnMain(async () =>
        {
            var userId = Guid.NewGuid();
            await DataManager.Instance.WorkTicketService.Save(new List<WorkTicket> { NewTicket(userId, "completed"), NewTicket(userId, "working") });

            var mine = await DataManager.Instance.WorkTicketService.GetAllTicketWithChildren(userId);
            Assert.Equal("working", Assert.Single(mine).UserAppointments.Single().SubStatus);
        });

        [Fact]
        public void DeletingAWorkOrderRemovesItsChildRows() => AppFixture.OnMain(async () =>
        {
            var ticket = NewTicket(Guid.NewGuid(), "working");
            await DataManager.Instance.WorkTicketService.Save(new List<WorkTicket> { ticket });

            // Deleting by ticket ID must remove the ticket row and its item rows.
            await DataManager.Instance.WorkTicketService.DeleteWorkTicketWithChildren(ticket.ID);

            Assert.Null(await DataManager.Instance.WorkTicketService.Get(x => x.ID == ticket.ID));
            Assert.Null(await DataManager.Instance.TicketItemService.Get(x => x.TicketID == ticket.ID));
        });

        /// <summary>
        /// Two estimates saved in one call must each keep their own contact, found by EstimateID.
        /// </summary>
        [Fact]
        public void EachEstimateKeepsItsOwnContact() => AppFixture.OnMain(async () =>
        {
            Estimate NewEstimate(string name) => new Estimate
            {
                ID = Guid.NewGuid(), EstimateNo = name, Contact = new Contact { ID = Guid.NewGuid(), FirstName = name }
            };
            var first = NewEstimate("First");
            var second = NewEstimate("Second");

            await DataManager.Instance.EstimateService.Save(new List<Estimate> { first, second });

            Assert.Equal("First", (await DataManager.Instance.ContactService.Get(x => x.EstimateID == first.ID)).FirstName);
            Assert.Equal("Second", (await DataManager.Instance.ContactService.Get(x => x.EstimateID == second.ID)).FirstName);
        });

        [Fact]
        public void LastSyncDateIsKeptPerSyncType() => AppFixture.OnMain(async () =>
        {
            // A sync type that has never been recorded reads as 1 January 1900.
            Assert.Equal(new DateTime(1900, 1, 1), await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.AppointmentService));

            var synced = new DateTime(2026, 5, 4, 3, 2, 1);
            await DataManager.Instance.SettingService.SyncInformationByType(SyncType.AppointmentService, synced);

            Assert.Equal(synced, await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.AppointmentService));
            // Recording AppointmentService leaves UpdateEstimate at the default, so dates are
            // stored per type.
            Assert.Equal(new DateTime(1900, 1, 1), await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.UpdateEstimate));
        });

        [Fact]
        public void QueuedOfflineTransactionIsClearedForItsWorkOrder() => AppFixture.OnMain(async () =>
        {
            var transaction = new OfflineTransaction
            {
                ID = Guid.NewGuid(), WorkTicketID = Guid.NewGuid(), TransactionType = "Working",
                subEntity = WorkOrderSubEntity.Default, UserAppointmentID = Guid.NewGuid()
            };
            await DataManager.Instance.OfflineTransactionService.Save(transaction);
            Assert.NotNull(await DataManager.Instance.OfflineTransactionService.Get(x => x.ID == transaction.ID));

            // The queued row is deleted by its ticket, transaction type, sub-entity and
            // appointment together.
            await DataManager.Instance.OfflineTransactionService.DeleteTransactionsOfWorkTicket(
                transaction.WorkTicketID, "Working", WorkOrderSubEntity.Default, transaction.UserAppointmentID.Value);

            Assert.Null(await DataManager.Instance.OfflineTransactionService.Get(x => x.ID == transaction.ID));
        });

        [Fact]
        public void ASecondDiscountOfAnEstimateOptionReplacesTheFirst() => AppFixture.OnMain(async () =>
        {
            var optionId = Guid.NewGuid();
            // Two discounts with different IDs but the same EstimateOptionID; after both saves one
            // row remains for the option, holding the second discount's name and amount.
            await DataManager.Instance.EstimateDiscountService.Save(new EstimateDiscount { ID = Guid.NewGuid(), EstimateOptionID = optionId, Name = "Senior discount", Amount = 10 });
            await DataManager.Instance.EstimateDiscountService.Save(new EstimateDiscount { ID = Guid.NewGuid(), EstimateOptionID = optionId, Name = "Spring special", Amount = 25 });

            // Single with a filter fails if the option has none or more than one discount row.
            var stored = Assert.Single(await DataManager.Instance.EstimateDiscountService.Get(), x => x.EstimateOptionID == optionId);
            Assert.Equal(("Spring special", 25m), (stored.Name, stored.Amount));
        });
    }
}
