/*
 * Drives the customer information page's view model through the one app and server in AppFixture,
 * shared by every class in the "app" collection, so each test signs in first and then opens a
 * ticket from the dashboard. Tests that create a work order or estimate sync the dashboard to pull
 * it into the local tables, and release it in a finally block. Tests that go offline restore the
 * online state in finally, so later tests never start offline. Reads go through AppFixture.OnMain
 * because the app's data services run on its main thread.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using EvleLio.Utils;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using Xamarin.Forms;
using Xunit;

namespace FSMobileApp.Tests
{
    /// <summary>Customer information: details, marking working online and offline, agreement banner, notes, links, the More menu.</summary>
    [Collection("app")]
    public class CustomerInfoTests
    {
        /// <summary>
        /// The collection's single fixture. The signed-in user and the shown page carry over from
        /// one test to the next.
        /// </summary>
        private readonly AppFixture fixture;

        /// <summary>
        /// xUnit passes in the shared AppFixture instance of the "app" collection.
        /// </summary>
        public CustomerInfoTests(AppFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// WO-1001 is expected to carry an active service agreement and WO-1002 none; neither
        /// agreement is expected to be expired.
        /// </summary>
        [Theory]
        [InlineData("WO-1001", true)]
        [InlineData("WO-1002", false)]
        public void DetailsCommentsAndTheAgreementBannerAreShown(string number, bool agreement)
        {
            var dashboard = DashboardSteps.Dashboard(fixture, "alice", "alice123");

            // Opens customer information for the dashboard ticket that matches the number.
            var info = DashboardSteps.Open(fixture, dashboard, t => t.TicketNumber == number);

            // The view model prefixes the raw ticket number, so "WO-1001" shows as "Order No.
            // WO-1001".
            Assert.Equal("Order No. " + number, info.TicketNumber);
            Assert.StartsWith("Open & ", info.WorkOrderState);
            Assert.Equal(agreement, info.IsServiceAgreementExist);
            Assert.False(info.IsServiceAgreementExpire);
            // The active-agreement message is only checked when a banner is expected.
            if (agreement)
                Assert.Equal(AppResources.ServiceAgreementActiveMesage, info.ServiceAgreementExpire);
            // The dispatch comment opens in the shared long-text popup in read-only mode.
            info.DispatchEditCommand.Execute(null);
            Assert.Equal(info.WorkOrderData.DispatchComment, info.PopupLongText);
            Assert.False(info.EditableEditor);
            // The job-site comment reuses the same popup fields, so PopupLongText and PopupTitle
            // now hold the last command's values.
            info.JobSiteCommentEditCommand.Execute(null);
            Assert.Equal(info.WorkOrderData.JobSite.Comment, info.PopupLongText);
            Assert.Equal(AppResources.JobSiteCommentLabel, info.PopupTitle);
        }

        /// <summary>
        /// Runs the same opening online and offline. The offline case must also queue the change
        /// and send it once back online.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OpeningADispatchedWorkOrderMarksItWorking(bool online)
        {
            var dashboard = DashboardSteps.Dashboard(fixture, "bob", "bob123");
            // Creates a fresh work order so this test can change its status; the returned object
            // carries its TicketNumber.
            var created = DashboardSteps.NewWorkOrder("Mark me working");
            try
            {
                // The true argument runs the sync so the new order reaches the local tables and
                // the dashboard slides.
                dashboard.SyncDataCommand.Execute(true);
                var ticket = DashboardSteps.Slide(dashboard, t => t.TicketNumber == (string)created["TicketNumber"]);
                // As dispatched: the server's create starts its own work orders as working.
                var local = AppFixture.OnMain(() => DataManager.Instance.WorkTicketService.GetWithChildren(ticket.ID));
                // Looks up the id of the "dispatched" code and writes it into the local copy only.
                local.SubStatusID = AppFixture.OnMain(() => DataManager.Instance.CodeTypeSystemService.Get(x => x.Code == "dispatched")).ID;
                AppFixture.OnMain(() => DataManager.Instance.WorkTicketService.Update(local));
                // Going offline after the local update makes the opening take the offline path.
                if (!online) DashboardSteps.Offline(dashboard);

                dashboard.OpenWorkOrderDetailCommand.Execute(null);
                DashboardSteps.Shown<CustomerInfoViewModel>(fixture);

                // Polls the local ticket until it carries the "working" code. Each poll reads it
                // again on the main thread.
                var working = AppFixture.OnMain(() => DataManager.Instance.CodeTypeSystemService.Get(x => x.Code == "working")).ID;
                Assert.True(AppFixture.WaitFor(() => AppFixture.OnMain(() => DataManager.Instance.WorkTicketService.GetWithChildren(ticket.ID)).SubStatusID == working));
                if (!online)
                {
                    // Offline, a "Working" queue entry must exist for this ticket and its
                    // appointment, and what Stored returns must still say "dispatched".
                    Assert.Contains(DashboardSteps.Queue(), q => q.WorkTicketID == ticket.ID && q.TransactionType == "Working" && q.UserAppointmentID == ticket.UserAppointmentId);
                    Assert.Equal("dispatched", (string)DashboardSteps.Stored("workorders", "ID", ticket.ID.ToString())["UserAppointments"][0]["SubStatus"]);
                    DashboardSteps.Online();
                    // Back online, the queue is expected to drain every entry for this ticket.
                    Assert.True(AppFixture.WaitFor(() => DashboardSteps.Queue().All(q => q.WorkTicketID != ticket.ID)));
                }
                // Both paths end with the stored appointment set to "working".
                Assert.Equal("working", (string)DashboardSteps.Stored("workorders", "ID", ticket.ID.ToString())["UserAppointments"][0]["SubStatus"]);
            }
            finally { DashboardSteps.Online(); DashboardSteps.Release(created); }
        }

        /// <summary>
        /// Edit mode marks the estimate "working" both online and offline. View mode, online only,
        /// leaves it "dispatched", so the new estimate must start dispatched.
        /// </summary>
        [Theory]
        [InlineData(true, true, "working")]
        [InlineData(true, false, "working")]
        [InlineData(false, true, "dispatched")]
        public void OpeningADispatchedEstimateMarksItWorkingInEditMode(bool edit, bool online, string subStatus)
        {
            var dashboard = DashboardSteps.Dashboard(fixture, "bob", "bob123");
            var created = DashboardSteps.NewEstimate("Mark me working");
            try
            {
                dashboard.SyncDataCommand.Execute(true);
                var ticket = DashboardSteps.Slide(dashboard, t => t.EstimateNo == (string)created["EstimateNo"]);
                if (!online) DashboardSteps.Offline(dashboard);

                (edit ? dashboard.OpenWorkOrderDetailCommand : dashboard.ViewWorkOrderDetailCommand).Execute(null);
                var info = DashboardSteps.Shown<CustomerInfoViewModel>(fixture);

                // Checks both the view model's appointment and the local appointment row found by
                // EstimateID.
                Assert.Equal(subStatus, info.WorkOrderData.UserAppointment.SubStatus);
                Assert.Equal(subStatus, AppFixture.OnMain(() => DataManager.Instance.UserAppointmentService.Get(x => x.EstimateID == ticket.ID)).SubStatus);
                if (!online)
                {
                    // Estimates queue an "Estimate_Working" entry keyed by EstimateID, where work
                    // orders use "Working" keyed by WorkTicketID.
                    Assert.Contains(DashboardSteps.Queue(), q => q.EstimateID == ticket.ID && q.TransactionType == "Estimate_Working");
                    DashboardSteps.Online();
                    Assert.True(AppFixture.WaitFor(() => DashboardSteps.Queue().All(q => q.EstimateID != ticket.ID)));
                }
                Assert.Equal(subStatus, (string)DashboardSteps.Stored("estimates", "ID", ticket.ID.ToString())["UserAppointments"][0]["SubStatus"]);
            }
            finally { DashboardSteps.Online(); DashboardSteps.Release(created); }
        }

        /// <summary>
        /// Unlike the comments above, the appointment note is editable and must reach the local
        /// appointment table.
        /// </summary>
        [Fact]
        public void TheAppointmentNoteOfAnEstimateIsKeptLocally()
        {
            var dashboard = DashboardSteps.Dashboard(fixture, "bob", "bob123");
            var created = DashboardSteps.NewEstimate("Note me");
            try
            {
                dashboard.SyncDataCommand.Execute(true);
                var info = DashboardSteps.Open(fixture, dashboard, t => t.EstimateNo == (string)created["EstimateNo"]);

                info.AppointmentEditCommand.Execute(null);
                Assert.True(info.EditableEditor);
                // Drives the popup through its named controls, as a user would, instead of setting
                // the view model property.
                var popup = (Views.Templates.LongTextEditor)fixture.ShownPage.FindByName("LongTextPopup");
                // The padding is deliberate: "  Gate code 4321 " must come back trimmed as "Gate
                // code 4321".
                popup.FindByName<Editor>("UserTextEditorAndroid").Text = "  Gate code 4321 ";
                popup.FindByName<Button>("DoneBtn").SendClicked();
                Assert.Equal("Gate code 4321", info.AppointmentNote);
                // Goes back to the dashboard before reading the stored note, so the check covers
                // what was saved on leaving.
                info.BackPressed.Execute(null);

                DashboardSteps.Shown<DashboardViewModel>(fixture);
                var appointment = AppFixture.OnMain(() => DataManager.Instance.UserAppointmentService.Get(x => x.ID == info.WorkOrderData.UserAppointment.ID));
                Assert.Equal("Gate code 4321", appointment.Note);
                // The appointment row is tied to the estimate through EstimateID, which equals the
                // page's TicketID.
                Assert.Equal(info.TicketID, appointment.EstimateID);
            }
            finally { DashboardSteps.Release(created); }
        }

        /// <summary>
        /// Each row pairs a command property name with the page type it must show. MB* commands are
        /// inherited from ViewModelBase, and reflection on CustomerInfoViewModel still finds them.
        /// Both estimate links lead to EstimatesView.
        /// </summary>
        [Theory]
        [InlineData(nameof(CustomerInfoViewModel.EquipmentCommand), typeof(EquipmentsView))]
        [InlineData(nameof(CustomerInfoViewModel.WorkOrderHistoryViewCommand), typeof(WorkOrderHistoryView))]
        [InlineData(nameof(CustomerInfoViewModel.JobSiteImagesCommand), typeof(JobSiteImagesView))]
        [InlineData(nameof(CustomerInfoViewModel.ServiceAgreementsViewCommand), typeof(ServiceAgreementTileView))]
        [InlineData(nameof(CustomerInfoViewModel.EstimateCommand), typeof(EstimatesView))]
        [InlineData(nameof(ViewModelBase.MBWorkOrderDetailsCommand), typeof(WorkOrderDetailsView))]
        [InlineData(nameof(ViewModelBase.MBMaterialsRequiredCommand), typeof(MaterialsRequiredView))]
        [InlineData(nameof(ViewModelBase.MBFinishPayCommand), typeof(FinishPayView))]
        [InlineData(nameof(ViewModelBase.MBEstimateCommand), typeof(EstimatesView))]
        public void LinksAndTheMoreMenuOpenTheirPages(string command, Type page)
        {
            var dashboard = DashboardSteps.Dashboard(fixture, "alice", "alice123");
            var info = DashboardSteps.Open(fixture, dashboard, t => t.TicketNumber == "WO-1001");

            ((ICommand)typeof(CustomerInfoViewModel).GetProperty(command).GetValue(info)).Execute(null);

            // On failure, the message names the page that was actually shown.
            Assert.True(AppFixture.WaitFor(() => page.IsInstanceOfType(fixture.ShownPage)), $"shown: {fixture.ShownPage}");
        }

        [Fact]
        public void TheMoreMenuLeadsBackToCustomerInformation()
        {
            var dashboard = DashboardSteps.Dashboard(fixture, "alice", "alice123");
            var info = DashboardSteps.Open(fixture, dashboard, t => t.TicketNumber == "WO-1001");
            info.MBMaterialsRequiredCommand.Execute(null);
            // Waits until the materials page is shown and its view model is no longer busy before
            // using its menu.
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is MaterialsRequiredView && !((ViewModelBase)fixture.ShownPage.BindingContext).IsBusy));

            ((ViewModelBase)fixture.ShownPage.BindingContext).MBCustomerInformationCommand.Execute(null);

            // The page reached back is checked by its title, which joins ticket number and
            // customer name: "WO-1001 - Chen residence".
            var back = DashboardSteps.Shown<CustomerInfoViewModel>(fixture);
            Assert.Equal("WO-1001 - Chen residence", back.NavTitle);
        }

        /// <summary>
        /// History and job-site images are fetched from the server, so offline they must alert and
        /// stay put.
        /// </summary>
        [Theory]
        [InlineData(nameof(CustomerInfoViewModel.WorkOrderHistoryViewCommand))]
        [InlineData(nameof(CustomerInfoViewModel.JobSiteImagesCommand))]
        public void HistoryAndJobSiteImagesNeedTheServer(string command)
        {
            var dashboard = DashboardSteps.Dashboard(fixture, "alice", "alice123");
            var info = DashboardSteps.Open(fixture, dashboard, t => t.TicketNumber == "WO-1001");
            try
            {
                // Offline is switched on after the page opens, so only the links run without a
                // connection.
                DashboardSteps.Offline(info);
                var link = (ICommand)typeof(CustomerInfoViewModel).GetProperty(command).GetValue(info);

                // The command is run inside DashboardSteps.Alerts, and the test passes when that
                // reports the offline alert text.
                Assert.True(DashboardSteps.Alerts(() => link.Execute(null), AppResources.OfflineErrorAlert));
                // No navigation may happen after the alert.
                Assert.IsType<CustomerInfoView>(fixture.ShownPage);
            }
            finally { DashboardSteps.Online(); }
        }
    }
}
