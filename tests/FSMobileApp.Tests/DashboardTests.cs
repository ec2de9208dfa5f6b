/*
 * Helpers and tests that drive the signed-in app's dashboard against the local server the shared
 * AppFixture starts. The helpers sign in, slide the dashboard to a ticket, and open or take the
 * app offline. They also call the server's API with the user's token to create, release and read
 * back records, and capture what the app writes to the console. The tests combine these steps:
 * they act through a view model's commands, pump the main thread until the state settles, then
 * check the view model, the local database read on the main thread, and the server's store.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Acr.UserDialogs;
using EvleLio.Utils;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace FSMobileApp.Tests
{
    /// <summary>Steps shared by the dashboard, customer information, equipment and job-site tests.</summary>
    internal static class DashboardSteps
    {
        /// <summary>
        /// Bob's user ID on the server; Appointments gives each new appointment to this user.
        /// </summary>
        public const string Bob = "a0000000-0000-4000-8000-000000000002";
        /// <summary>
        /// Job site and customer that NewWorkOrder and NewEstimate attach their records to.
        /// </summary>
        public const string AlvarezSite = "1c000000-0000-4000-8000-000000000003";
        public const string AlvarezCustomer = "1a000000-0000-4000-8000-000000000003";

        /// <summary>Signs in (the first time with setup) and waits for the dashboard's load to end.</summary>
        public static DashboardViewModel Dashboard(AppFixture fixture, string user, string password)
        {
            // SignInAndSetUp returns early when the dashboard is already shown for the same user,
            // so tests in the shared collection mostly reuse one session.
            var dashboard = fixture.SignInAndSetUp(user, password);
            // The dashboard counts as loaded only when no sync is running and at least one ticket
            // is listed; the assert fails after the minute WaitFor allows.
            Assert.True(AppFixture.WaitFor(() => !DashboardViewModel.SyncInProgress && dashboard.MockTickets?.Count > 0));
            return dashboard;
        }

        /// <summary>The page shown once its view model is T and not busy.</summary>
        public static T Shown<T>(AppFixture fixture) where T : ViewModelBase
        {
            // The message names the page actually shown, so a wrong navigation can be seen from
            // the failure.
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage?.BindingContext is T vm && !vm.IsBusy), $"{typeof(T).Name} not shown; shown: {fixture.ShownPage}");
            return (T)fixture.ShownPage.BindingContext;
        }

        /// <summary>Slides the dashboard to the ticket (through a neighbour when it is the current slide).</summary>
        public static Ticket Slide(DashboardViewModel dashboard, Func<Ticket, bool> which)
        {
            // Waits for a sync to end and the ticket to appear, since a sync started by the caller
            // may still be loading it.
            Assert.True(AppFixture.WaitFor(() => !DashboardViewModel.SyncInProgress && dashboard.MockTickets?.Any(which) == true));
            var ticket = dashboard.MockTickets.First(which);
            var index = dashboard.MockTickets.IndexOf(ticket);
            // When the ticket is already the current slide, Index is first moved to a neighbour so
            // the assignment below is a change and not the same value again. Example: with three
            // tickets, Index 0 and target 0, Index goes to 1 and then back to 0; with one ticket
            // there is no neighbour and Index is only set to 0.
            if (dashboard.Index == index && dashboard.MockTickets.Count > 1)
                dashboard.Index = index == 0 ? 1 : 0;
            dashboard.Index = index;
            // The slide is done only when the dashboard's TicketId has followed Index to this
            // ticket.
            Assert.True(AppFixture.WaitFor(() => dashboard.TicketId == ticket.ID));
            return ticket;
        }

        /// <summary>Dashboard → the ticket's appointment (edit or view) → customer information.</summary>
        public static CustomerInfoViewModel Open(AppFixture fixture, DashboardViewModel dashboard, Func<Ticket, bool> which, bool edit = false)
        {
            // Edit runs the open command and view runs the view command; both end when customer
            // information is shown and not busy.
            Slide(dashboard, which);
            (edit ? dashboard.OpenWorkOrderDetailCommand : dashboard.ViewWorkOrderDetailCommand).Execute(null);
            return Shown<CustomerInfoViewModel>(fixture);
        }

        /// <summary>
        /// Sets the device's network to none and waits until the shown view model reports no
        /// internet.
        /// </summary>
        public static void Offline(ViewModelBase shown)
        {
            Xamarin.Essentials.HeadlessDevice.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
            Assert.True(AppFixture.WaitFor(() => !shown.IsInternetAvailable));
        }

        /// <summary>
        /// Puts the network back to null; tests call this in finally so a failed step does not
        /// leave the shared app offline for later tests.
        /// </summary>
        public static void Online() => Xamarin.Essentials.HeadlessDevice.NetworkAccess = null;

        /// <summary>The server's API with the signed-in user's token.</summary>
        public static JToken Api(HttpMethod method, string path, JToken body = null, HttpContent content = null)
        {
            // Calls are blocking and bypass the app, so a test can prepare or inspect server data
            // between app steps.
            using (var http = new HttpClient())
            {
                var request = new HttpRequestMessage(method, Environment.GetEnvironmentVariable("FSMOBILE_API_URL") + path);
                // The token is put in the header as is, with no scheme, and validation is skipped
                // so its format is not checked.
                request.Headers.TryAddWithoutValidation("Authorization", ViewModelLocator.Resolve<Services.Configuration.IConfigurationService>().UserInfo.Token);
                // A given content wins over body; body is sent as UTF-8 JSON; with neither, the
                // request has no content.
                request.Content = content ?? (body == null ? null : new StringContent(body.ToString(), Encoding.UTF8, "application/json"));
                var response = http.SendAsync(request).Result;
                var text = response.Content.ReadAsStringAsync().Result;
                // A failing status fails the test with the response text as its message; a success
                // is parsed as JSON.
                Assert.True(response.IsSuccessStatusCode, text);
                return JToken.Parse(text);
            }
        }

        /// <summary>A data set of the server's store.</summary>
        public static JArray Store(string set) => (JArray)Api(HttpMethod.Get, "_store/" + set);

        /// <summary>
        /// One open appointment for Bob today from 16:00 to 17:00 with the given sub-status and a
        /// fresh ID, in the form the server's create and save calls take.
        /// </summary>
        public static JArray Appointments(string subStatus) => new JArray(new JObject
        {
            ["ID"] = Guid.NewGuid().ToString(), ["User"] = new JObject { ["ID"] = Bob, ["FirstName"] = "Bob", ["LastName"] = "Singh" },
            ["AppointmentType"] = "PrimaryTech", ["AppointmentDate"] = DateTime.Today.ToString("yyyy-MM-dd"),
            ["StartTime"] = "16:00:00", ["EndTime"] = "17:00:00", ["Status"] = "open", ["SubStatus"] = subStatus
        });

        /// <summary>A work order of bob's own at the Alvarez residence, with an open appointment (dispatched unless said).</summary>
        public static JObject NewWorkOrder(string issue, string subStatus = "dispatched", Action<JObject> change = null)
        {
            // The same ID goes on the work order and on its payment's TicketID, so the payment
            // belongs to this order.
            var id = Guid.NewGuid().ToString();
            var wo = new JObject
            {
                ["ID"] = id, ["JobSiteID"] = AlvarezSite, ["CustomerID"] = AlvarezCustomer, ["Issue"] = issue,
                ["Payment"] = new JObject { ["ID"] = Guid.NewGuid().ToString(), ["TicketID"] = id },
                ["UserAppointments"] = Appointments(subStatus)
            };
            // change runs on the request before it is posted, so a test can drop or alter fields;
            // for example, a test removes JobSiteID.
            change?.Invoke(wo);
            // The server's answer is returned; tests read TicketNumber, EstimateNo and
            // UserAppointmentId from it.
            return (JObject)Api(HttpMethod.Post, "workorder/create", wo);
        }

        /// <summary>An open estimate of bob's own at the Alvarez residence, with a dispatched appointment, as changed by change.</summary>
        public static JObject NewEstimate(string description, Action<JObject> change = null)
        {
            // No ID is set here, unlike NewWorkOrder; the estimate's number and appointment are
            // taken from the server's answer.
            var estimate = new JObject
            {
                ["JobSiteID"] = AlvarezSite, ["CustomerID"] = AlvarezCustomer, ["Description"] = description, ["Status"] = "Open",
                ["StatusID"] = "d0000019-0000-4000-8000-000000000001", ["UserAppointments"] = Appointments("dispatched")
            };
            // Same as in NewWorkOrder: the test may change the body before it is sent.
            change?.Invoke(estimate);
            return (JObject)Api(HttpMethod.Post, "estimate/save", estimate);
        }

        /// <summary>Gives the appointment back on the server, so bob's day holds only the sample work again.</summary>
        public static void Release(JObject ticket)
        {
            // An EstimateNo marks an estimate, released through its own endpoint with an empty
            // note; anything else is released as a work order by ID and appointment ID.
            if (ticket["EstimateNo"] != null)
                Api(HttpMethod.Post, $"estimate/release?userAppointmentId={ticket["UserAppointmentId"]}&note=");
            else
                Api(HttpMethod.Put, "workorder?Action=Release", new JObject { ["ID"] = ticket["ID"], ["UserAppointmentId"] = ticket["UserAppointmentId"] });
        }

        /// <summary>
        /// The first record of the set whose field key, read as a string, equals value, or null
        /// when none does.
        /// </summary>
        public static JObject Stored(string set, string key, string value) =>
            (JObject)Store(set).FirstOrDefault(r => (string)r[key] == value);

        /// <summary>
        /// Reads the offline transaction queue on the main thread, as the app's own data calls run.
        /// </summary>
        public static System.Collections.Generic.List<EvleLio.Entity.FS.OfflineTransaction> Queue() =>
            AppFixture.OnMain(() => DataManager.Instance.OfflineTransactionService.Get(1));

        /// <summary>Whether the action shows an alert with the message (the dialogs stand-in writes each one to the console).</summary>
        public static bool Alerts(Action action, string message) =>
            Console(action, text => text.Contains("[UserDialogs] Alert") && text.Contains(message)).Contains(message);

        /// <summary>Runs the action and returns what it wrote to the console (the host prints opened links and documents).</summary>
        public static string Console(Action action, Func<string, bool> until)
        {
            // Console output is swapped for a synchronized writer because the app may write from
            // other threads while the main thread is pumped.
            var before = System.Console.Out;
            var written = new System.IO.StringWriter();
            System.Console.SetOut(System.IO.TextWriter.Synchronized(written));
            try
            {
                action();
                // WaitFor's result is ignored: after a minute without a match, the text written so
                // far is still returned and the caller's own check fails. Alerts waits for a line
                // with both the alert marker and the message, but then only checks that the
                // message appears.
                AppFixture.WaitFor(() => until(written.ToString()));
            }
            finally { System.Console.SetOut(before); }
            // The original writer is put back in finally, even when the action throws.
            return written.ToString();
        }
    }

    /// <summary>Dashboard: today's work, sync, opening an appointment, release back, directions, dispatch comment.</summary>
    [Collection("app")]
    public class DashboardTests
    {
        /// <summary>
        /// xUnit hands every test in the "app" collection the same fixture, so app state and server
        /// data carry over between tests.
        /// </summary>
        private readonly AppFixture fixture;

        public DashboardTests(AppFixture fixture) => this.fixture = fixture;

        [Fact]
        public void TodaysWorkOrdersAndEstimatesAreShownAndStored()
        {
            // Alice's sample day: two work orders and one estimate are expected, and two other
            // sample work orders must not be listed.
            var dashboard = DashboardSteps.Dashboard(fixture, "alice", "alice123");

            Assert.True(AppFixture.WaitFor(() => dashboard.MockTickets.Any(t => t.TicketNumber == "WO-1001") && dashboard.MockTickets.Any(t => t.TicketNumber == "WO-1002")
                                                 && dashboard.MockTickets.Any(t => t.EstimateNo == "EST-2001" && t.WorkOrderType == WorkOrderType.Estimate)));
            Assert.DoesNotContain(dashboard.MockTickets, t => t.TicketNumber == "WO-1003" || t.TicketNumber == "WO-0990");
            // With tickets listed, the slider is expected to be visible.
            Assert.True(dashboard.IsSliderVisible);
            var alice = Guid.Parse("a0000000-0000-4000-8000-000000000001");
            // The dashboard's load also stored the tickets in the local database, including each
            // one's job site.
            var stored = AppFixture.OnMain(() => DataManager.Instance.WorkTicketService.GetAllTicketWithChildren(alice));
            Assert.Contains(stored, w => w.TicketNumber == "WO-1001" && w.JobSite?.DisplayName == "Chen residence");
            var estimates = AppFixture.OnMain(() => DataManager.Instance.EstimateService.GetAllEstimateWithChildren(alice));
            Assert.Contains(estimates, e => e.EstimateNo == "EST-2001");
        }

        [Fact]
        public void OfflineTheDashboardComesFromTheDatabaseAndSyncIsRefused()
        {
            var dashboard = DashboardSteps.Dashboard(fixture, "alice", "alice123");
            DashboardViewModel home;
            try
            {
                // The settings page and back are opened while offline, so the new dashboard view
                // model must load its tickets without the server.
                DashboardSteps.Offline(dashboard);
                dashboard.SettingsCommand.Execute(null);
                DashboardSteps.Shown<SettingsViewModel>(fixture);
                // Waits until the old dashboard is no longer busy before going home from settings.
                Assert.True(AppFixture.WaitFor(() => !dashboard.IsBusy));
                ((ViewModelBase)fixture.ShownPage.BindingContext).HomeCommand.Execute(null);
                // Home builds a new dashboard view model; the wait ends only when a different one
                // is shown.
                Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is DashboardView && fixture.ShownPage.BindingContext != dashboard));
                home = (DashboardViewModel)fixture.ShownPage.BindingContext;

                // Exactly the three sample tickets are expected again, now read while offline.
                Assert.True(AppFixture.WaitFor(() => home.MockTickets?.Count(t => t.TicketNumber == "WO-1001" || t.TicketNumber == "WO-1002" || t.EstimateNo == "EST-2001") == 3));
                // The command gets IsInternetAvailable, here false, and must show the offline
                // alert rather than sync.
                Assert.True(DashboardSteps.Alerts(() => home.SyncDataCommand.Execute(home.IsInternetAvailable), AppResources.OfflineErrorAlert));
            }
            finally { DashboardSteps.Online(); }

            // Back online, the same command must start a sync and see it through to its end.
            home.SyncDataCommand.Execute(true);
            Assert.True(AppFixture.WaitFor(() => DashboardViewModel.SyncInProgress));
            Assert.True(AppFixture.WaitFor(() => !DashboardViewModel.SyncInProgress));
        }

        [Fact]
        public void ASyncTheServerDoesNotAnswerKeepsTheStoredWorkOrdersAndEstimates()
        {
            var dashboard = DashboardSteps.Dashboard(fixture, "alice", "alice123");

            // The server address points at a port where nothing listens, and is put back in
            // finally even when an assert fails.
            AppFixture.ServerUnreachable(() =>
            {
                dashboard.SyncDataCommand.Execute(true);
                // Waiting for the start first keeps the end check from passing before the sync has
                // begun.
                Assert.True(AppFixture.WaitFor(() => DashboardViewModel.SyncInProgress));
                Assert.True(AppFixture.WaitFor(() => !DashboardViewModel.SyncInProgress));
            });

            // The failed sync must leave both the stored records and the dashboard's tickets as
            // they were.
            var alice = Guid.Parse("a0000000-0000-4000-8000-000000000001");
            Assert.Contains(AppFixture.OnMain(() => DataManager.Instance.WorkTicketService.GetAllTicketWithChildren(alice)), w => w.TicketNumber == "WO-1001");
            Assert.Contains(AppFixture.OnMain(() => DataManager.Instance.EstimateService.GetAllEstimateWithChildren(alice)), e => e.EstimateNo == "EST-2001");
            Assert.Contains(dashboard.MockTickets, t => t.TicketNumber == "WO-1001");
        }

        [Fact]
        public void AWorkOrderAndAnEstimateWithoutAJobSiteAreShown()
        {
            var dashboard = DashboardSteps.Dashboard(fixture, "bob", "bob123");
            // Both records are created on the server without JobSiteID; the sync below must still
            // bring them to the dashboard.
            var workOrder = DashboardSteps.NewWorkOrder("No job site yet", change: wo => wo.Remove("JobSiteID"));
            var estimate = DashboardSteps.NewEstimate("No job site yet", e => e.Remove("JobSiteID"));
            try
            {
                dashboard.SyncDataCommand.Execute(true);

                // Slide fails if either ticket never appears once the sync ends.
                DashboardSteps.Slide(dashboard, t => t.TicketNumber == (string)workOrder["TicketNumber"]);
                DashboardSteps.Slide(dashboard, t => t.EstimateNo == (string)estimate["EstimateNo"]);
            }
            finally
            {
                // Released in finally so Bob's day goes back to the sample work whatever the
                // outcome.
                DashboardSteps.Release(workOrder);
                DashboardSteps.Release(estimate);
            }
        }

        [Fact]
        public void ManualSyncResendsAFailedCompletion()
        {
            var dashboard = DashboardSteps.Dashboard(fixture, "bob", "bob123");
            // A working work order built with FinishPayTests.WithMaterial; the stock check below
            // compares against the stock read before the resend.
            var created = DashboardSteps.NewWorkOrder("Completion failed to reach the office", "working", FinishPayTests.WithMaterial);
            var number = (string)created["TicketNumber"];
            dashboard.SyncDataCommand.Execute(true);
            var ticket = DashboardSteps.Slide(dashboard, t => t.TicketNumber == number);
            var stock = FinishPayTests.LocalStock();
            // What the offline replay leaves when the completion is refused: the transaction marked processed, and a failed one.
            AppFixture.OnMain(() => DataManager.Instance.OfflineTransactionService.Save(new EvleLio.Entity.FS.OfflineTransaction
                { WorkTicketID = ticket.ID, TransactionType = "Complete", subEntity = WorkOrderSubEntity.WorkOrder, UserAppointmentID = ticket.UserAppointmentId, IsProcessed = true }));
            // Together with the processed transaction above, this failed entry is what the sync
            // must pick up and send again.
            AppFixture.OnMain(() => DataManager.Instance.FailedTransactionService.Save(new EvleLio.Entity.FS.FailedTransactions
                { WorkTicketID = ticket.ID, TransactionType = "Complete", UserAppointmentID = ticket.UserAppointmentId, datetime = DateTime.Now }));

            dashboard.SyncDataCommand.Execute(true);

            // Each check reads the table again on the main thread until no failed entry for the
            // ticket is left.
            Assert.True(AppFixture.WaitFor(() => AppFixture.OnMain(() => DataManager.Instance.FailedTransactionService.Get(1)).All(f => f.WorkTicketID != ticket.ID)));
            Assert.True(AppFixture.WaitFor(() => DashboardSteps.Queue().All(q => q.WorkTicketID != ticket.ID)));
            // On the server, the appointment must be completed and the order's StatusID set to the
            // expected value.
            var stored = DashboardSteps.Stored("workorders", "TicketNumber", number);
            Assert.Equal("completed", (string)stored["UserAppointments"][0]["Status"]);
            Assert.Equal("d0000009-0000-4000-8000-000000000002", (string)stored["StatusID"]);
            // Local stock must drop by exactly two once the completion is applied.
            Assert.Equal(stock - 2, FinishPayTests.LocalStock());
            // A completed ticket leaves the dashboard once the following sync ends.
            Assert.True(AppFixture.WaitFor(() => !DashboardViewModel.SyncInProgress && dashboard.MockTickets.All(t => t.TicketNumber != number)));
        }

        [Theory]
        [InlineData(true, WorkOrderMode.Edit)]
        [InlineData(false, WorkOrderMode.View)]
        public void AnAppointmentOpensInCustomerInformation(bool edit, WorkOrderMode mode)
        {
            // The ticket's number, its customer and its job site form the page title that is
            // checked below.
            var dashboard = DashboardSteps.Dashboard(fixture, "alice", "alice123");

            var info = DashboardSteps.Open(fixture, dashboard, t => t.TicketNumber == "WO-1002", edit);

            Assert.Equal(mode, info.Mode);
            Assert.Equal(Guid.Parse("20000000-0000-4000-8000-000000000002"), info.TicketID);
            Assert.Equal("WO-1002 - Riverside Dental - main office", info.NavTitle);
            // Opening the appointment also stores the ticket and mode in the configuration service
            // and sets the global appointment.
            var workOrder = ViewModelLocator.Resolve<Services.Configuration.IConfigurationService>().WorkOrder;
            Assert.Equal(info.TicketID, workOrder.TicketID);
            Assert.Equal(mode, workOrder.WorkOrderMode);
            Assert.Equal("2a000000-0000-4000-8000-000000000002", ViewModelBase.GlobalUserAppointment?.ID.ToString());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReleaseBackGivesTheAppointmentBack(bool estimate)
        {
            // A new record keeps the sample work intact, since release really gives the
            // appointment back.
            var dashboard = DashboardSteps.Dashboard(fixture, "bob", "bob123");
            var created = estimate ? DashboardSteps.NewEstimate("Release me") : DashboardSteps.NewWorkOrder("Release me");
            // The cast on the second lambda gives the conditional expression a type; the same
            // filter is used for sliding and for the check that the ticket is gone.
            Func<Ticket, bool> mine = estimate ? t => t.EstimateNo == (string)created["EstimateNo"] : (Func<Ticket, bool>)(t => t.TicketNumber == (string)created["TicketNumber"]);
            dashboard.SyncDataCommand.Execute(true);
            var ticket = DashboardSteps.Slide(dashboard, mine);

            // The queued yes answers the confirmation the release command asks for.
            UserDialogs.QueueConfirmAnswer(true);
            dashboard.ReleaseBackCommand.Execute(null);

            // On the server the appointment becomes cancelled.
            Assert.True(AppFixture.WaitFor(() => !dashboard.IsBusy && !dashboard.MockTickets.Any(mine)));
            var stored = estimate ? DashboardSteps.Stored("estimates", "ID", ticket.ID.ToString()) : DashboardSteps.Stored("workorders", "ID", ticket.ID.ToString());
            Assert.Equal("cancelled", (string)stored["UserAppointments"][0]["Status"]);
            if (estimate)
            {
                // A released estimate is removed locally, but its lite row stays with sub-status
                // rescheduled; a released work order is simply removed.
                Assert.Null(AppFixture.OnMain(() => DataManager.Instance.EstimateService.GetWithChildren(ticket.ID)));
                var lite = AppFixture.OnMain(() => DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == ticket.ID));
                Assert.Equal("rescheduled", lite?.UserAppointmentSubStatusCode);
            }
            else
                Assert.Null(AppFixture.OnMain(() => DataManager.Instance.WorkTicketService.GetWithChildren(ticket.ID)));
        }

        /// <summary>
        /// Two cases: online with a no answer, and offline with a yes answer. In both, WO-1003 must
        /// stay on the dashboard and stay open on the server.
        /// </summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void ReleaseBackNeedsTheServerAndAYes(bool online, bool answer)
        {
            var dashboard = DashboardSteps.Dashboard(fixture, "bob", "bob123");
            DashboardSteps.Slide(dashboard, t => t.TicketNumber == "WO-1003");
            try
            {
                if (!online) DashboardSteps.Offline(dashboard);
                // Answers left over from other tests are cleared first so this one gets the queued
                // answer; they are cleared again in finally.
                UserDialogs.ClearQueuedAnswers();
                UserDialogs.QueueConfirmAnswer(answer);
                if (online)
                    dashboard.ReleaseBackCommand.Execute(null);
                else
                    Assert.True(DashboardSteps.Alerts(() => dashboard.ReleaseBackCommand.Execute(null), AppResources.OfflineErrorAlert));
                // Waits for the command to finish before the checks, whether it asked, alerted or
                // did nothing.
                Assert.True(AppFixture.WaitFor(() => !dashboard.IsBusy));
            }
            finally { DashboardSteps.Online(); UserDialogs.ClearQueuedAnswers(); }
            Assert.Contains(dashboard.MockTickets, t => t.TicketNumber == "WO-1003");
            Assert.Equal("open", (string)DashboardSteps.Stored("workorders", "TicketNumber", "WO-1003")["UserAppointments"][0]["Status"]);
        }

        [Fact]
        public void DirectionsOpenTheMapAtTheJobSite()
        {
            var dashboard = DashboardSteps.Dashboard(fixture, "alice", "alice123");
            DashboardSteps.Slide(dashboard, t => t.TicketNumber == "WO-1001");

            // The host prints each opened link; capturing stops once a line with "Open: " is
            // written.
            var written = DashboardSteps.Console(() => dashboard.OpenGoogleMapCommand.Execute(null), text => text.Contains("Open: "));

            // The link holds the job site's coordinates followed by its address in parentheses.
            Assert.Contains("Open: http://maps.google.com/?daddr=39.7817,-89.6501(1420 Maple Ave, Springfield, IL 62704)", written);
        }

        /// <summary>
        /// A work order and an estimate: each shows its own comment under its own title resource.
        /// </summary>
        [Theory]
        [InlineData("WO-1001", "DispatchCommentStaticLabel", "Customer home from 8 am. Furnace in basement.")]
        [InlineData("EST-2001", "MBEstimateInternalNote", "Old unit is R-22; quote both options.")]
        public void TheDispatchCommentOpensReadOnly(string number, string title, string comment)
        {
            var dashboard = DashboardSteps.Dashboard(fixture, "alice", "alice123");
            DashboardSteps.Slide(dashboard, t => t.TicketNumber == number || t.EstimateNo == number);

            dashboard.DispatchEditCommand.Execute(null);

            // The popup is opened with the comment's text; the title comes from the resource named
            // in the case.
            Assert.True(dashboard.EditTextPopup);
            Assert.Equal(comment, dashboard.PopupLongText);
            Assert.Equal(AppResources.ResourceManager.GetString(title), dashboard.DispatchCommentTitle);
        }
    }
}
