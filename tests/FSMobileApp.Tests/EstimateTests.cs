/*
 * End-to-end tests of the mobile app's estimate screens. They drive view models and pages in a
 * headless host while the API server at FSMOBILE_API_URL holds the data. Each test seeds its own
 * server records through a lazily signed-in HttpClient (OfficeEstimate, OfficeWorkOrder) and syncs
 * the dashboard so they are local. It then walks the screens as a user would, through OpenTicket,
 * OpenEstimates, RowAction, NewEstimate or Present, and reads the server's store back to check
 * what was saved. UI state is awaited with AppFixture.WaitFor, and confirm answers are queued on
 * the UserDialogs stub before the step that asks. Network changes are undone and work orders
 * released in finally blocks, so later tests find the app and dashboard as expected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows.Input;
using Acr.UserDialogs;
using EvleLio.Utils;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels;
using FSMobileApp.Views;
using FSMobileApp.Views.Templates;
using FSMobileApp.Views.Templates.Cells;
using Newtonsoft.Json.Linq;
using SignaturePad.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using EstimateLite = FSMobileApp.Models.Estimate.EstimateLite;

namespace FSMobileApp.Tests
{
    /// <summary>
    /// Estimates: alice reaches them from today's estimate EST-2001 (its job site's list) or from a
    /// work order's More menu. Whatever a test approves, declines, converts or merges is its own: an estimate or
    /// a work order the office makes on the server for it (released from alice's dashboard when done).
    /// </summary>
    [Collection("app")]
    public class EstimateTests
    {
        /// <summary>
        /// Price book item IDs. AddFromPriceBook matches them against PriceBookLineItem.ID, and
        /// saved estimate lines are checked against them as PriceBookItemID.
        /// </summary>
        private const string Capacitor = "f2000000-0000-4000-8000-000000000007";
        private const string AcCheck = "f2000000-0000-4000-8000-000000000004";
        /// <summary>
        /// The app host shared by the "app" collection. xUnit runs the tests of one collection one
        /// after another, so they share this fixture and its signed-in state but never run side by
        /// side.
        /// </summary>
        private readonly AppFixture fixture;

        public EstimateTests(AppFixture fixture) => this.fixture = fixture;

        // ------------------------------------------------------------ the office's side (server data of the test's own)

        private static readonly Lazy<HttpClient> server = new Lazy<HttpClient>(() =>
        {
            // One client serves the whole run: Lazy builds it on first use and signs in once. An
            // unset FSMOBILE_API_URL makes the Uri constructor throw, and Lazy then rethrows that
            // same exception on every later use.
            var client = new HttpClient { BaseAddress = new Uri(Environment.GetEnvironmentVariable("FSMOBILE_API_URL")) };
            // The login call blocks on .Result; the Token property of its JSON reply is what
            // authorizes every later request.
            var login = JObject.Parse(client.PostAsync("login", Json(new JObject { ["UserName"] = "alice", ["Password"] = "alice123" }))
                .Result.Content.ReadAsStringAsync().Result);
            // TryAddWithoutValidation adds the token exactly as it comes, with no scheme in front
            // and no header parsing that could reject it.
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", (string)login["Token"]);
            return client;
        });

        /// <summary>
        /// Every request body goes through here: the token's JSON text, UTF-8 encoded, with the
        /// application/json content type.
        /// </summary>
        private static StringContent Json(JToken body) => new StringContent(body.ToString(), Encoding.UTF8, "application/json");

        /// <summary>The server's data set, as GET /_store/{set} reads it back.</summary>
        private static JArray Store(string set) => JArray.Parse(server.Value.GetStringAsync($"_store/{set}").Result);

        /// <summary>
        /// Used for attachment bytes: url is the FilePath the store reports, resolved against the
        /// client's base address when it is relative.
        /// </summary>
        private static byte[] ServerFile(string url) => server.Value.GetByteArrayAsync(url).Result;

        /// <summary>
        /// Returns null when no estimate has the ID, which tests use to show nothing was saved. The
        /// match uses Guid.ToString's lowercase hyphenated form.
        /// </summary>
        private static JObject ServerEstimate(Guid id) => (JObject)Store("estimates").FirstOrDefault(e => (string)e["ID"] == id.ToString());

        /// <summary>
        /// An estimate the office makes at the Chen job site: EST-2001's options and lines under new IDs and the
        /// next number, in the status asked; with an appointment of alice's (dated yesterday, so it leaves her
        /// dashboard once completed), two such when asked, or none; with a required material when asked.
        /// </summary>
        private static (Guid Id, string Number) OfficeEstimate(string status, bool withAppointment = false, bool withMaterial = false, bool secondAppointment = false)
        {
            // DeepClone detaches the copy from the array just read, so it can be rewritten freely;
            // First throws if the store has no EST-2001.
            var e = (JObject)Store("estimates").First(x => (string)x["EstimateNo"] == "EST-2001").DeepClone();
            var id = Guid.NewGuid();
            // Only these four statuses can be asked for; any other, such as Converted, throws
            // KeyNotFoundException.
            var statusIds = new Dictionary<string, string> { ["Open"] = "1", ["Submitted"] = "2", ["Approved"] = "3", ["Declined"] = "4" };
            e["ID"] = id;
            // Blanked so the server numbers the estimate itself; the number it assigns is read
            // from the save's reply at the end.
            e["EstimateNo"] = "";
            e["Status"] = status;
            // The status digit completes a fixed ID pattern. Approved maps to 3, giving
            // d0000019-0000-4000-8000-000000000003; this works only while each mapped value is a
            // single digit.
            e["StatusID"] = $"d0000019-0000-4000-8000-00000000000{statusIds[status]}";
            // Each option and each of its lines gets a fresh ID and points at its new parent, so
            // no saved row shares an ID with EST-2001.
            foreach (var option in e["Options"])
            {
                var optionId = Guid.NewGuid();
                option["ID"] = optionId;
                option["EstimateID"] = id;
                foreach (var line in option["Items"]) { line["ID"] = Guid.NewGuid(); line["EstimateOptionID"] = optionId; }
                // Template materials are dropped from every option, so the only material the
                // estimate can have is the one added just below.
                option["MaterialItems"] = new JArray();
            }
            // The material hangs off the first option's second line: ParentPriceBookItemID takes
            // that line's new ID (Items[1]) and ParentLineCounter says 2. The template's first
            // option therefore needs at least two lines.
            if (withMaterial)
                ((JArray)e["Options"][0]["MaterialItems"]).Add(new JObject
                {
                    ["ID"] = Guid.NewGuid(), ["EstimateOptionID"] = e["Options"][0]["ID"], ["ItemNo"] = "CAP-45-5",
                    ["Description"] = "Run capacitor 45/5 MFD", ["Location"] = "Main warehouse", ["LocationMnemonic"] = "WH1",
                    ["LocationID"] = "b0000000-0000-4000-8000-000000000003", ["Required"] = 1, ["LineCounter"] = 1,
                    ["ItemId"] = "f6000000-0000-4000-8000-000000000003", ["UOMID"] = "d0000014-0000-4000-8000-000000000001",
                    ["ParentPriceBookItemID"] = e["Options"][0]["Items"][1]["ID"], ["ParentLineCounter"] = "2"
                });
            // Sub-objects that are present get the new estimate ID, and a missing or null part is
            // skipped here. Payment and PromisedTime, though, are written to directly below and
            // must exist.
            foreach (var part in new[] { "PromisedTime", "Contact", "Priority", "ServiceType", "Payment" })
                if (e[part] is JObject o) o["EstimateID"] = id;
            e["Payment"]["ID"] = Guid.NewGuid();
            e["PromisedTime"]["ID"] = Guid.NewGuid();
            // The extra appointment is cloned before the loop, so it too gets its own new ID,
            // yesterday's date and dispatched state. Without withAppointment the whole array is
            // replaced anyway and the clone is dropped.
            if (secondAppointment)
                ((JArray)e["UserAppointments"]).Add(e["UserAppointments"][0].DeepClone());
            if (withAppointment)
                foreach (var a in e["UserAppointments"])
                {
                    a["ID"] = Guid.NewGuid();
                    a["EstimateID"] = id;
                    // Yesterday at midnight, in the sortable "s" form with no time zone suffix.
                    a["AppointmentDate"] = DateTime.Today.AddDays(-1).ToString("s");
                    a["Status"] = "open";
                    a["SubStatus"] = "dispatched";
                }
            else
                e["UserAppointments"] = new JArray();
            // Blocks on the save and returns the server-assigned number, which tests use to find
            // the estimate in lists.
            var saved = JObject.Parse(server.Value.PostAsync("estimate/save", Json(e)).Result.Content.ReadAsStringAsync().Result);
            return (id, (string)saved["EstimateNo"]);
        }

        /// <summary>A work order the office dispatches to alice at the Chen job site (WO-1001's lines; WO-0990's paid check when asked).</summary>
        private static (Guid Id, string Number) OfficeWorkOrder(bool withPayment = false)
        {
            // The store is read once; the same array later supplies WO-0990's payment.
            var all = Store("workorders");
            var wo = (JObject)all.First(x => (string)x["TicketNumber"] == "WO-1001").DeepClone();
            var id = Guid.NewGuid();
            wo["ID"] = id;
            // Blanked so the server assigns the number returned below; appointments are emptied so
            // none are copied from WO-1001.
            wo["TicketNumber"] = "";
            wo["UserAppointments"] = new JArray();
            // Lines and payment get new IDs tied to the new work order, so nothing it saves shares
            // an ID with WO-1001.
            foreach (var line in wo["Items"]) { line["ID"] = Guid.NewGuid(); line["TicketID"] = id; }
            wo["Payment"]["ID"] = Guid.NewGuid();
            wo["Payment"]["TicketID"] = id;
            if (withPayment)
            {
                // Only TotalPaid and the PaidDetails come from WO-0990. Each detail gets a new ID
                // and points at this work order's new payment; the TotalPaid test expects exactly
                // one such entry, of 169.03.
                var paid = all.First(x => (string)x["TicketNumber"] == "WO-0990")["Payment"];
                wo["Payment"]["TotalPaid"] = paid["TotalPaid"];
                wo["Payment"]["PaidDetails"] = paid["PaidDetails"].DeepClone();
                foreach (var detail in wo["Payment"]["PaidDetails"]) { detail["ID"] = Guid.NewGuid(); detail["PaymentID"] = wo["Payment"]["ID"]; }
            }
            var saved = JObject.Parse(server.Value.PostAsync("workorder/create", Json(wo)).Result.Content.ReadAsStringAsync().Result);
            return (id, (string)saved["TicketNumber"]);
        }

        /// <summary>Takes a work order of the test's own (or the appointment given) back from alice, so it leaves her dashboard.</summary>
        private static void Release(Guid workOrderId, string appointmentId = null) =>
            server.Value.PutAsync("workorder?Action=Release", Json(new JObject { ["ID"] = workOrderId, ["UserAppointmentId"] = appointmentId })).Wait();

        // ------------------------------------------------------------ the user's way

        private static T Find<T>(Element root) where T : Element => FindAll<T>(root).FirstOrDefault();

        /// <summary>
        /// Depth-first over logical children, each parent before its children. Find's first match
        /// is therefore the root itself when it is a T, otherwise the earliest in tree order; when
        /// nothing matches the list is empty and Find returns null.
        /// </summary>
        private static List<T> FindAll<T>(Element root) where T : Element
        {
            var all = new List<T>();
            if (root is T found) all.Add(found);
            foreach (var child in ((IElementController)root).LogicalChildren)
                all.AddRange(FindAll<T>(child));
            return all;
        }

        /// <summary>
        /// The cast throws unless the shown page is a WorkOrderBaseView, so read this only while
        /// such a page is on top.
        /// </summary>
        private View Content => ((WorkOrderBaseView)fixture.ShownPage).MainContent;

        /// <summary>Turns the device's connection off (None) or back to the machine's (null), on the main thread as the platform does.</summary>
        private static void Network(NetworkAccess? access) => AppFixture.OnMain(async () => HeadlessDevice.NetworkAccess = access);

        /// <summary>Forgets the last alert, so a wait for an alert sees the one the step under test raises.</summary>
        private static void ClearAlert() => typeof(UserDialogs).GetProperty(nameof(UserDialogs.LastAlert)).SetValue(null, null);

        /// <summary>Checks (off the main thread's pump) until the condition holds, pumping the app between checks.</summary>
        private static bool Eventually(Func<bool> condition)
        {
            // At most 300 checks, with a 50 ms pump of the main thread after each failing one. It
            // returns false instead of throwing, and the caller's Assert reports the timeout.
            for (var i = 0; i < 300; i++)
            {
                if (condition()) return true;
                Host.Program.MainThread.Pump(() => false, TimeSpan.FromMilliseconds(50));
            }
            return false;
        }

        /// <summary>Signs alice in and syncs the dashboard (its sync button), so the server's latest work is local.</summary>
        private DashboardViewModel SyncDashboard()
        {
            var dashboard = fixture.SignInAndSetUp("alice", "alice123");
            // An empty action runs on the main thread before each wait, so that thread has taken a
            // turn before the sync flags are read.
            AppFixture.OnMain(async () => { });
            Assert.True(AppFixture.WaitFor(() => !DashboardViewModel.SyncInProgress));
            // The sync is started only after any sync begun by sign-in has ended. Afterwards both
            // the global sync flag and the dashboard's own busy flag must drop.
            dashboard.SyncDataCommand.Execute(true);
            AppFixture.OnMain(async () => { });
            Assert.True(AppFixture.WaitFor(() => !DashboardViewModel.SyncInProgress && !dashboard.IsBusy));
            return dashboard;
        }

        /// <summary>Opens the dashboard slide of the work order or estimate and returns its customer information.</summary>
        private CustomerInfoViewModel OpenTicket(string number)
        {
            var dashboard = fixture.SignInAndSetUp("alice", "alice123");
            // A ticket matches by either its estimate number or its work order number; comparing
            // with == true keeps waiting while MockTickets is still null.
            Assert.True(AppFixture.WaitFor(() => dashboard.MockTickets?.Any(t => t.EstimateNo == number || t.TicketNumber == number) == true));
            var index = dashboard.MockTickets.IndexOf(dashboard.MockTickets.First(t => t.EstimateNo == number || t.TicketNumber == number));
            // Index is set on the main thread, and the wait for TicketId to follow it makes sure
            // the detail command opens that ticket and not the one shown before.
            AppFixture.OnMain(async () => dashboard.Index = index);
            Assert.True(AppFixture.WaitFor(() => dashboard.TicketId == dashboard.MockTickets[index].ID));
            dashboard.OpenWorkOrderDetailCommand.Execute(null);
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is CustomerInfoView));
            // The binding context is read only once CustomerInfoView is on top, and it must finish
            // loading before callers run its commands.
            var info = (CustomerInfoViewModel)fixture.ShownPage.BindingContext;
            Assert.True(AppFixture.WaitFor(() => !info.IsBusy));
            return info;
        }

        /// <summary>Today's estimate EST-2001, customer information, Estimates: the Chen job site's list.</summary>
        private EstimatesViewModel OpenEstimates()
        {
            // From EST-2001's customer information, EstimateCommand opens the estimates of its job
            // site, which is why that list reports IsJobSite.
            OpenTicket("EST-2001").EstimateCommand.Execute(null);
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is EstimatesView));
            var list = (EstimatesViewModel)fixture.ShownPage.BindingContext;
            // Estimates being non-null is awaited as well as IsBusy, since the list can be idle
            // before it has loaded.
            Assert.True(AppFixture.WaitFor(() => !list.IsBusy && list.Estimates != null));
            return list;
        }

        /// <summary>Opens the row's action popup (the row as the page's list template builds it) and picks the action.</summary>
        private void RowAction(EstimatesViewModel list, string estimateNo, string action)
        {
            var estimate = list.Estimates.First(e => e.EstimateNo == estimateNo);
            // The cell is built from the ListView's own ItemTemplate and bound to the row's item,
            // so it offers the same popup and actions a row on screen has.
            var viewCell = (ViewCell)Find<ListView>(Content).ItemTemplate.CreateContent();
            viewCell.BindingContext = estimate;
            var cell = (EstimateCell)viewCell.View;
            AppFixture.OnMain(async () => cell.OpenPopUpCommand.Execute(estimate));
            // Checked straight after OnMain returns, so the popup must open within the command
            // itself.
            Assert.True(estimate.IsOpenPopup);
            // Actions are matched by their title, the localized text callers pass from
            // AppResources; First throws if the row does not offer that action.
            var item = cell.RowActionsRadioList.First(i => i.Title == action);
            AppFixture.OnMain(async () => cell.SelectedActionCommand.Execute(item));
        }

        private EstimateOptionViewModel ShownOption()
        {
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is EstimateOptionView));
            var option = (EstimateOptionViewModel)fixture.ShownPage.BindingContext;
            // The page can be shown before its estimate and option are loaded, so both are
            // awaited.
            Assert.True(AppFixture.WaitFor(() => option.ShowEstimateDetails && option.SelectedEstimateOption != null));
            return option;
        }

        /// <summary>The work order's More menu, Estimates, Add: a new estimate's page.</summary>
        private EstimateOptionViewModel NewEstimate(string workOrderNumber)
        {
            // MBEstimateCommand is the work order's route to its estimates, unlike EstimateCommand
            // on the job-site route; AddEstimate then starts a blank one.
            OpenTicket(workOrderNumber).MBEstimateCommand.Execute(null);
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is EstimatesView));
            var list = (EstimatesViewModel)fixture.ShownPage.BindingContext;
            Assert.True(AppFixture.WaitFor(() => !list.IsBusy));
            list.AddEstimate.Execute(null);
            var option = ShownOption();
            // IsNewEstimate stays true until the first save, and SaveNew waits for it to turn
            // false.
            Assert.True(option.IsNewEstimate);
            return option;
        }

        /// <summary>Items tab, price book: searches, sets the line's quantity and saves it to the estimate.</summary>
        private void AddFromPriceBook(EstimateOptionViewModel option, string priceBookItemId, int quantity)
        {
            option.ItemsTabCommand.Execute(null);
            option.PricebookSelectorCommand.Execute(null);
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is PriceBookSubCategorySelectorView));
            var selector = (PriceBookSubCategorySelectorViewModel)fixture.ShownPage.BindingContext;
            // The search entry is focused first, as a user would, before the items are polled.
            selector.EntryFocusedCommand.Execute(null);
            // Re-reads ObservablePricebookItems on every call, so polling sees items that arrive
            // later. Entries that are not a SelectorTemplateClass holding a PriceBookLineItem
            // become null and are passed over by x?.ID.
            PriceBookLineItem Line() => selector.ObservablePricebookItems?.Select(x => (x as SelectorTemplateClass)?.Item as PriceBookLineItem)
                .FirstOrDefault(x => x?.ID == new Guid(priceBookItemId));
            Assert.True(AppFixture.WaitFor(() => Line() != null));
            var line = Line();
            // Selection and quantity are set on the item directly, then OnTextChangedCommand
            // reports the change as typing would; saving waits until ShowSave is set.
            line.Item.IsSelected = true;
            line.Item.QuantityValue = quantity;
            selector.OnTextChangedCommand.Execute(line);
            Assert.True(AppFixture.WaitFor(() => selector.ShowSave));
            selector.SaveCommand.Execute(null);
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is EstimateOptionView));
        }

        /// <summary>Save on a new estimate: it stays on the page, reloaded as the saved estimate.</summary>
        private void SaveNew(EstimateOptionViewModel option)
        {
            option.SaveCommand.Execute(null);
            // The wait ends only once IsNewEstimate is false, the details show again and the page
            // is idle. This holds whether the save reached the server or, offline, the local
            // queue.
            Assert.True(AppFixture.WaitFor(() => !option.IsNewEstimate && option.ShowEstimateDetails && !option.IsBusy));
        }

        /// <summary>Draws on the page's signature pad and accepts it.</summary>
        private void Sign(ICommand open, Func<string> signature, ICommand accept)
        {
            open.Execute(null);
            var pad = Find<SignaturePadView>(Content);
            // A three-point stroke drawn on the main thread, where the pad lives; signature() then
            // polls the view model until the drawing reaches it as text.
            AppFixture.OnMain(async () => pad.AddStroke(new[] { new Point(2, 2), new Point(60, 30), new Point(120, 8) }));
            Assert.True(AppFixture.WaitFor(() => !string.IsNullOrEmpty(signature())));
            // Accept runs only once the signature text is set, so an empty pad is never accepted.
            accept.Execute(null);
        }

        /// <summary>Presents the estimate from the Chen job site's list (confirming the warning an estimate not Open gets).</summary>
        private EstimatePresentationViewModel Present(string number)
        {
            var list = OpenEstimates();
            Assert.True(AppFixture.WaitFor(() => list.Estimates.Any(e => e.EstimateNo == number)));
            // Presenting an estimate that is not Open asks for confirmation. The yes answer is
            // queued first so the dialog finds it when it opens.
            if (list.Estimates.First(e => e.EstimateNo == number).StatusCode != "Open")
                UserDialogs.QueueConfirmAnswer(true);
            RowAction(list, number, AppResources.MBPresentEstimate);
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is EstimatePresentationView));
            var presentation = (EstimatePresentationViewModel)fixture.ShownPage.BindingContext;
            // A matching EstimateNo and a total above zero show that this estimate's data has
            // loaded, not just the page.
            Assert.True(AppFixture.WaitFor(() => presentation.Estimate?.EstimateNo == number && presentation.TotalAmount > 0 && !presentation.IsBusy));
            return presentation;
        }

        // ------------------------------------------------------------ list

        [Fact]
        public void EstimatesOfTheJobSiteAreListedWithTheirAssignee()
        {
            var list = OpenEstimates();

            var estimate = list.Estimates.First(e => e.EstimateNo == "EST-2001");
            // The list was reached from the job site's estimate, and EST-2001 is Open and stored
            // on the device.
            Assert.True(list.IsJobSite);
            Assert.Equal("Open", estimate.StatusCode);
            // The assignee fills in after the list itself, so it is awaited.
            Assert.True(AppFixture.WaitFor(() => estimate.AssignedUser == "Alice Morgan"));
            Assert.True(estimate.IsEstimateAvailableInDB);
        }

        [Fact]
        public void OfflineTheListOffersOnlyTheUsersOwnOpenEstimates()
        {
            // The office's estimate has no appointment, so the sync does not store it on the
            // device and the list shows it only from the server.
            var office = OfficeEstimate("Open");
            SyncDashboard();
            var list = OpenEstimates();
            try
            {
                // Offline, availability follows local storage: the office's estimate is not
                // stored, EST-2001 is.
                Network(NetworkAccess.None);

                Assert.False(list.Estimates.First(e => e.EstimateNo == office.Number).IsEstimateAvailableInDB);
                Assert.True(list.Estimates.First(e => e.EstimateNo == "EST-2001").IsEstimateAvailableInDB);
            }
            finally { Network(null); }
            // Checked after finally has restored the network: the same row becomes available again
            // without the list being reopened.
            Assert.True(list.Estimates.First(e => e.EstimateNo == office.Number).IsEstimateAvailableInDB);
        }

        // ------------------------------------------------------------ row actions

        [Fact]
        public void ViewingAnEstimateNotStoredLocallyFetchesItFromTheServer()
        {
            var office = OfficeEstimate("Open");
            SyncDashboard();
            var list = OpenEstimates();
            // Shows the estimate is not stored before the View action, so what is stored
            // afterwards came from the server.
            Assert.Null(AppFixture.OnMain(() => DataManager.Instance.EstimateService.GetEstimateWithOptions(office.Id)));

            // The View action is offered under the ViewEquipment title.
            RowAction(list, office.Number, AppResources.ViewEquipment);

            var option = ShownOption();
            // Opened through View, the page is read-only.
            Assert.False(option.IsEditable);
            Assert.Equal(office.Number, option.Estimate.EstimateNo);
            // The two lines are EST-2001's, copied into the office's estimate by OfficeEstimate.
            Assert.Equal(new[] { "Install A/C condenser, 2.5 ton", "Run capacitor 45/5 MFD" }, option.WorkTicketItems.Select(i => i.Description));
            var stored = AppFixture.OnMain(() => DataManager.Instance.EstimateService.GetEstimateWithOptions(office.Id));
            // Viewing stores the whole estimate on the device, flagged as downloaded, with both of
            // its options.
            Assert.True(stored.IsDownloadedFromServer);
            Assert.Equal(2, stored.Options.Count);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EditingAnApprovedEstimateAsksFirst(bool answer)
        {
            var office = OfficeEstimate("Approved");
            SyncDashboard();
            var list = OpenEstimates();

            // The answer is queued before the action that asks, so the confirm dialog takes it.
            UserDialogs.QueueConfirmAnswer(answer);
            RowAction(list, office.Number, AppResources.EditOption);

            if (answer)
                Assert.True(ShownOption().IsEditable);
            else
            {
                // No page change is awaited when the answer is no, so an empty pass on the main
                // thread runs before checking that the list is still shown.
                AppFixture.OnMain(async () => { });
                Assert.IsType<EstimatesView>(fixture.ShownPage);
            }
        }

        [Fact]
        public void PdfOfAnEstimateOpensInTheViewer()
        {
            var list = OpenEstimates();

            // PDFTitle is the row action that opens the PDF viewer.
            RowAction(list, "EST-2001", AppResources.PDFTitle);

            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is PdfViewerView));
            var pdf = (PdfViewerViewModel)fixture.ShownPage.BindingContext;
            Assert.True(AppFixture.WaitFor(() => pdf.ContentStream != null));
            var head = new byte[5];
            // The stream is rewound first, since it may already have been read when the viewer
            // loaded it. ReadExactly throws if it holds fewer than five bytes.
            pdf.ContentStream.Position = 0;
            pdf.ContentStream.ReadExactly(head);
            // Every PDF file begins with %PDF-, so these five bytes show the stream holds a PDF.
            Assert.Equal("%PDF-", Encoding.ASCII.GetString(head));
        }

        /// <summary>
        /// Attribute arguments must be constants, so the rows give resource key names and the texts
        /// are looked up through ResourceManager.GetString.
        /// </summary>
        [Theory]
        [InlineData("PDFTitle", "OfflineErrorAlert")]
        [InlineData("MBEmail", "EmailOffline")]
        public void OfflineThePdfAndEmailActionsOnlyTellTheUser(string action, string alert)
        {
            var list = OpenEstimates();
            try
            {
                Network(NetworkAccess.None);

                // Cleared before the action, so an equal alert left from an earlier step cannot
                // end the wait.
                ClearAlert();
                RowAction(list, "EST-2001", AppResources.ResourceManager.GetString(action));

                Assert.True(AppFixture.WaitFor(() => UserDialogs.LastAlert == AppResources.ResourceManager.GetString(alert)));
                // Offline, neither action leaves the list.
                Assert.IsType<EstimatesView>(fixture.ShownPage);
            }
            finally { Network(null); }
        }

        // ------------------------------------------------------------ create and edit, save

        [Fact]
        public void NewEstimateWithAPriceBookLineIsSavedOnTheServer()
        {
            // The new estimate belongs to the test's own work order, and finally releases that
            // work order even when an assertion fails.
            var office = OfficeWorkOrder();
            try
            {
                SyncDashboard();
                var option = NewEstimate(office.Number);
                // Two of the AcCheck item, so the saved line must have quantity 2.
                AddFromPriceBook(option, AcCheck, 2);
                option.TotalTabCommand.Execute(null);
                Assert.True(AppFixture.WaitFor(() => option.TotalAmount > 0));

                SaveNew(option);

                var saved = ServerEstimate(option.Estimate.ID);
                // The estimate records the work order it was made from as OriginWorkTicketID.
                Assert.Equal(office.Id.ToString(), (string)saved["OriginWorkTicketID"]);
                Assert.Equal("Open", (string)saved["Status"]);
                var line = saved["Options"][0]["Items"].Single();
                Assert.Equal(AcCheck, (string)line["PriceBookItemID"]);
                Assert.Equal(2m, (decimal)line["Quantity"]);
                // The server's Total must equal the total the Total tab showed.
                Assert.Equal((decimal)option.TotalAmount, (decimal)saved["Total"]);
                var lite = AppFixture.OnMain(() => DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == option.Estimate.ID));
                // On the device the estimate's lite row is flagged as created by the technician in
                // this session.
                Assert.True(lite.IsCreatedByTechInCurrentSession);
                // The work order's estimates page lies under the option page in the navigation
                // stack. Last takes the most recently pushed EstimatesView; its list is the work
                // order's, not a job site's, and it gains the saved estimate.
                var workOrderEstimates = (EstimatesViewModel)fixture.App.MainPage.Navigation.NavigationStack.OfType<EstimatesView>().Last().BindingContext;
                Assert.False(workOrderEstimates.IsJobSite);
                Assert.True(AppFixture.WaitFor(() => workOrderEstimates.Estimates?.Any(e => e.EstimateNo == option.Estimate.EstimateNo) == true));
            }
            finally { Release(office.Id); }
        }

        [Theory]
        [InlineData(0, "", "InvalidExpiryDate")]
        [InlineData(5, "15", "MBEstimateDurationError")]
        public void SaveRefusesAnExpiryNotAfterCreationOrMinutesOtherThanHalfHours(int expiryDays, string minutes, string alert)
        {
            // WO-1001 itself is used, since the save must be refused before anything reaches the
            // server.
            var option = NewEstimate("WO-1001");
            // Zero days makes expiry equal to creation, which is refused as not after it. Five
            // days is valid, so that row fails only on 15 minutes, which is not a half hour.
            option.Estimate.ExpirationDate = option.Estimate.CreatedDate.AddDays(expiryDays);
            option.Estimate.MinuteDuration = minutes;

            ClearAlert();
            option.SaveCommand.Execute(null);

            // Waits for the matching alert and for the page to be idle again; the estimate then
            // stays new and absent from the server.
            Assert.True(AppFixture.WaitFor(() => UserDialogs.LastAlert == AppResources.ResourceManager.GetString(alert) && !option.IsBusy));
            Assert.True(option.IsNewEstimate);
            Assert.Null(ServerEstimate(option.Estimate.ID));
        }

        [Fact]
        public void StoredMaterialsOfAnEstimateAreShownAndKeptWhenItIsSaved()
        {
            // The office's estimate carries one required material, CAP-45-5, under its first
            // option.
            var office = OfficeEstimate("Open", withMaterial: true);
            SyncDashboard();
            var list = OpenEstimates();
            RowAction(list, office.Number, AppResources.EditOption);
            var option = ShownOption();

            option.MaterialrequiredTabCommand.Execute(null);
            Assert.Equal("CAP-45-5", option.MaterialRequiredList.Single().ItemNo);
            // Saving an existing estimate, unlike a new one, returns to the list, so the wait
            // below is for EstimatesView.
            option.SaveCommand.Execute(null);

            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is EstimatesView));
            // The material survives the save as the only material of the first option.
            Assert.Equal("CAP-45-5", (string)ServerEstimate(office.Id)["Options"][0]["MaterialItems"].Single()["ItemNo"]);
        }

        /// <summary>Attachments tab, Add images, the gallery once a photo: the photos saved with the description.</summary>
        private string[] AddPhotos(EstimateOptionViewModel option, int count, string description)
        {
            option.AttachmentsTabCommand.Execute(null);
            option.AddImagesCommand.Execute(null);
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is AddImagesView));
            var images = (AddImagesViewModel)fixture.ShownPage.BindingContext;
            Assert.True(AppFixture.WaitFor(() => images.Files != null));
            var photos = new string[count];
            // One gallery pick per photo: each is written to a uniquely named temp file, queued as
            // the gallery's next pick and awaited until the page holds i + 1 files. The lambda
            // reads i within the same pass of the loop.
            for (var i = 0; i < count; i++)
            {
                photos[i] = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"condenser-{Guid.NewGuid():N}.png");
                // The same fixed bytes go into every file, and callers compare them with what the
                // server stores.
                System.IO.File.WriteAllBytes(photos[i], Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
                Host.HeadlessDevices.QueueGalleryFile(photos[i]);
                images.OpenGalleryCommand.Execute(null);
                Assert.True(AppFixture.WaitFor(() => images.Files.Count == i + 1));
            }
            // A single description, set after all picks, is saved with the whole batch.
            images.Description = description;
            images.SaveCommand.Execute(null);
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is EstimateOptionView));
            return photos;
        }

        [Fact]
        public void AttachmentsAreUploadedAndTheirDescriptionPatched()
        {
            var office = OfficeWorkOrder();
            try
            {
                SyncDashboard();
                var option = NewEstimate(office.Number);
                var photo = AddPhotos(option, 1, "Old condenser")[0];

                SaveNew(option);

                // Single: the option's one photo must make exactly one attachment row on the
                // server.
                var file = Store("estimateattachments").Single(a => (string)a["EstimateOptionID"] == option.SelectedEstimateOption.ID.ToString());
                Assert.Equal("Old condenser", (string)file["Description"]);
                // The uploaded file is fetched by its FilePath and compared byte for byte with the
                // local photo.
                Assert.Equal(System.IO.File.ReadAllBytes(photo), ServerFile((string)file["FilePath"]));

                // Editing the only attachment opens the long text popup, found by its
                // AutomationId. The new text is typed into its Editor and its last button pressed,
                // both on the main thread.
                option.EditAttachmentCommand.Execute(option.AttachmentsForCarousel.Single());
                var editor = FindAll<LongTextEditor>(Content).First(x => x.AutomationId == "EstimateOptionView_LongTextPopup");
                AppFixture.OnMain(async () => Find<Editor>(editor).Text = "Old R-22 condenser");
                AppFixture.OnMain(async () => ((IButtonController)FindAll<Button>(editor).Last()).SendClicked());
                // This second save is of an existing estimate, so it returns to the list; the same
                // attachment ID must then carry the new description.
                option.SaveCommand.Execute(null);

                Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is EstimatesView));
                Assert.Equal("Old R-22 condenser", (string)Store("estimateattachments").Single(a => (string)a["ID"] == (string)file["ID"])["Description"]);
            }
            finally { Release(office.Id); }
        }

        [Fact]
        public void APhotoSelectedPastTheFirstPageStaysSelectedWhenSaved()
        {
            var office = OfficeWorkOrder();
            try
            {
                SyncDashboard();
                var option = NewEstimate(office.Number);
                // Seven photos are added, and the test expects TicketAttachments to hold 2 entries
                // for them; the seventh is found among AttachmentsForCarousel by its temp file
                // name.
                var seventh = System.IO.Path.GetFileName(AddPhotos(option, 7, "Old condenser").Last());
                Assert.Equal(2, option.TicketAttachments.Count);
                option.AttachmentsForCarousel.Single(f => f.FileName == seventh).IsSelected = true;

                SaveNew(option);

                // The seventh photo's attachment row on the server must carry IsSelected true.
                Assert.True((bool)Store("estimateattachments").Single(a => (string)a["FileName"] == seventh)["IsSelected"]);
            }
            finally { Release(office.Id); }
        }

        [Fact]
        public void DiscountAndTaxGroupChosenOnTheTotalTabChangeTheTotalAndAreSaved()
        {
            var office = OfficeWorkOrder();
            try
            {
                SyncDashboard();
                var option = NewEstimate(office.Number);
                // Two capacitors make an approved price of 78, as the discount page reports;
                // before any discount or tax change the total shown must exceed 78.
                AddFromPriceBook(option, Capacitor, 2);
                option.TotalTabCommand.Execute(null);
                Assert.True(AppFixture.WaitFor(() => option.TotalAmount > 78));

                option.DiscountSelectionCommand.Execute(null);
                Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is DiscountSelectorView));
                var discounts = (DiscountSelectorViewModel)fixture.ShownPage.BindingContext;
                Assert.True(AppFixture.WaitFor(() => discounts.DiscountList?.Count > 0));
                Assert.Equal(78m, discounts.TotalApprovedPrice);
                // The discount is chosen by name and saved, and the wait ends once the option
                // shows a discount.
                discounts.SelectDiscountCommand.Execute(discounts.DiscountList.First(d => d.Name == "Senior discount"));
                discounts.SaveCommand.Execute(null);
                Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is EstimateOptionView && option.SelectedEstimateOption.TotalDiscount > 0));
                option.TaxLabelCommand.Execute(null);
                Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is TaxSelectorView));
                var taxes = (TaxSelectorViewModel)fixture.ShownPage.BindingContext;
                Assert.True(AppFixture.WaitFor(() => taxes.MockTicketTotalTaxSelector?.Count > 0));
                // Tax exempt takes tax out of the total.
                taxes.SelectTaxItemCommand.Execute(taxes.MockTicketTotalTaxSelector.First(t => t.Name == "Tax exempt"));
                taxes.SaveCommand.Execute(null);
                Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is EstimateOptionView));

                // Worked numbers: a discount of 7.8 on 78 is 10%, and with no tax the total is 78
                // − 7.8 = 70.2, which must also be the saved Total.
                Assert.Equal(7.8m, option.SelectedEstimateOption.TotalDiscount);
                Assert.Equal(78m - 7.8m, (decimal)option.TotalAmount);
                SaveNew(option);
                var saved = ServerEstimate(option.Estimate.ID);
                Assert.Equal("Senior discount", (string)saved["Options"][0]["Discount"]["Name"]);
                // The saved payment carries the tax group chosen here, compared by its ID.
                Assert.Equal("e0000000-0000-4000-8000-000000000002", (string)saved["Payment"]["TaxGroupID"]);
                Assert.Equal(70.2m, (decimal)saved["Total"]);
            }
            finally { Release(office.Id); }
        }

        [Fact]
        public void TotalPaidListsTheWorkOrdersPaymentsAndPayOpensForTheEstimateTotal()
        {
            // The work order carries WO-0990's paid check, which the estimate's Total Paid page
            // lists.
            var office = OfficeWorkOrder(withPayment: true);
            try
            {
                SyncDashboard();
                var option = NewEstimate(office.Number);
                AddFromPriceBook(option, AcCheck, 1);
                option.TotalTabCommand.Execute(null);
                Assert.True(AppFixture.WaitFor(() => option.TotalAmount > 0));

                option.TotalPaidCommand.Execute(null);
                Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is TotalPaidView));
                var paid = (TotalPaidViewModel)fixture.ShownPage.BindingContext;
                // Exactly one paid entry, of 169.03, copied from WO-0990.
                Assert.True(AppFixture.WaitFor(() => paid.ViewTotalPaids?.Count == 1));
                Assert.Equal(169.03m, paid.ViewTotalPaids.Single().Amount);
                // Back returns to the option page before Pay is tried.
                paid.BackPressed.Execute(null);
                Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is EstimateOptionView));

                option.PayCommand.Execute(null);
                Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is PaymentView));
                // Pay opens the payment page for the estimate's own total.
                Assert.Equal(option.TotalAmount, ((PaymentViewModel)fixture.ShownPage.BindingContext).TotalAmount);
            }
            finally { Release(office.Id); }
        }

        [Fact]
        public void SignatureTakenOnTheTotalTabIsSavedWithTheEstimate()
        {
            var office = OfficeWorkOrder();
            try
            {
                SyncDashboard();
                var option = NewEstimate(office.Number);
                option.TotalTabCommand.Execute(null);

                Sign(option.CustomerSignaturePopUpCommand, () => option.SignatureText, option.SignatureAcceptPopupCommand);
                // Accepting closes the popup and leaves a signature image on the option.
                Assert.False(option.SignaturePopup);
                Assert.NotNull(option.CustomerSignImage);
                SaveNew(option);

                // CustomerSignImg is stored as base64 text, and its decoded bytes must open with
                // the PNG signature 0x89, P, N, G.
                var image = Convert.FromBase64String((string)ServerEstimate(option.Estimate.ID)["CustomerSignImg"]);
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, image.Take(4));
            }
            finally { Release(office.Id); }
        }

        [Fact]
        public void WarrantyOnTheTotalTabOpensTheWarrantyTerms()
        {
            // MBEstimateDetailsCommand opens EST-2001 straight on its option page, editable.
            OpenTicket("EST-2001").MBEstimateDetailsCommand.Execute(null);
            var option = ShownOption();
            Assert.True(option.IsEditable);
            option.TotalTabCommand.Execute(null);
            // The warranty button is found by its AutomationId and must be visible on the Total
            // tab before the command runs.
            Assert.True(FindAll<Button>(Content).Single(b => b.AutomationId == "EstimatesTotalView_WarrantyCommand").IsVisible);

            option.WarrantyCommand.Execute(null);

            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is WarrantyTermsView));
        }

        [Fact]
        public void EstimateSavedOfflineIsQueuedAndSentWhenBackOnline()
        {
            var office = OfficeWorkOrder();
            try
            {
                SyncDashboard();
                var option = NewEstimate(office.Number);
                AddFromPriceBook(option, AcCheck, 1);
                // The network goes off just before saving; finally turns it back on even if an
                // assertion fails.
                Network(NetworkAccess.None);

                SaveNew(option);

                var id = option.Estimate.ID;
                // The save is queued as one offline AddEstimate transaction keyed by the
                // estimate's ID. The estimate is stored on the device and absent from the server.
                var queued = AppFixture.OnMain(() => DataManager.Instance.OfflineTransactionService.GetAllWithChildren(x => x.EntityID == id));
                Assert.Equal("AddEstimate", queued.Single().TransactionType);
                Assert.Null(ServerEstimate(id));
                Assert.NotNull(AppFixture.OnMain(() => DataManager.Instance.EstimateService.GetEstimateWithOptions(id)));

                // Back online, the queue is sent: the estimate reaches the server with its AcCheck
                // line, and its transaction leaves the queue.
                Network(null);

                Assert.True(AppFixture.WaitFor(() => ServerEstimate(id) != null));
                Assert.Equal(AcCheck, (string)ServerEstimate(id)["Options"][0]["Items"].Single()["PriceBookItemID"]);
                // The queue is read through OnMain, and Eventually pumps the app between reads so
                // sending can progress while the test waits.
                Assert.True(Eventually(() => AppFixture.OnMain(() => DataManager.Instance.OfflineTransactionService.GetAllWithChildren(x => x.EntityID == id)).Count == 0));
            }
            finally
            {
                // Restored here too, in case an assertion failed while offline, before the work
                // order is released.
                Network(null);
                Release(office.Id);
            }
        }

        // ------------------------------------------------------------ present

        [Fact]
        public void ApprovalNeedsTheCustomersSignatureAndCanBeUndone()
        {
            var office = OfficeEstimate("Open");
            SyncDashboard();
            var presentation = Present(office.Number);

            ClearAlert();
            // Approving without a signature raises the signature alert and leaves the server's
            // status Open.
            presentation.ApproveEstimateCommand.Execute(null);
            Assert.True(AppFixture.WaitFor(() => UserDialogs.LastAlert == AppResources.EstimateSignatureRequiredError));
            Assert.Equal("Open", (string)ServerEstimate(office.Id)["Status"]);

            // With the customer's signature the approval reaches the server along with the image.
            Sign(presentation.CustomerSignaturePopUpCommand, () => presentation.SignatureText, presentation.SignatureAcceptPopupCommand);
            presentation.ApproveEstimateCommand.Execute(null);
            Assert.True(AppFixture.WaitFor(() => presentation.IsEstimateApproved && !presentation.IsBusy));
            var approved = ServerEstimate(office.Id);
            Assert.Equal("Approved", (string)approved["Status"]);
            Assert.False(string.IsNullOrEmpty((string)approved["CustomerSignImg"]));

            // Undo asks first. The queued yes lets it return the estimate to Open on the server
            // and on the device, with the signature cleared.
            UserDialogs.QueueConfirmAnswer(true);
            presentation.UndoApprovalCommand.Execute(null);
            Assert.True(AppFixture.WaitFor(() => !presentation.IsEstimateApproved && !presentation.IsBusy));
            Assert.Equal("Open", (string)ServerEstimate(office.Id)["Status"]);
            Assert.True(string.IsNullOrEmpty((string)ServerEstimate(office.Id)["CustomerSignImg"]));
            Assert.Equal("Open", AppFixture.OnMain(() => DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == office.Id)).StatusCode);
        }

        [Fact]
        public void DeclineAndItsUndoReachTheServer()
        {
            var office = OfficeEstimate("Open");
            SyncDashboard();
            var presentation = Present(office.Number);

            // Declining needs no signature and no confirmation; the server and the local lite row
            // both show Declined.
            presentation.DeclineEstimateCommand.Execute(null);
            Assert.True(AppFixture.WaitFor(() => presentation.IsEstimateDeclined && !presentation.IsBusy));
            Assert.Equal("Declined", (string)ServerEstimate(office.Id)["Status"]);
            Assert.Equal("Declined", AppFixture.OnMain(() => DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == office.Id)).StatusCode);

            // Undoing the decline is confirmed and returns the estimate to Open on the server and
            // in the presentation.
            UserDialogs.QueueConfirmAnswer(true);
            presentation.UndoDeclineCommand.Execute(null);
            Assert.True(AppFixture.WaitFor(() => !presentation.IsEstimateDeclined && !presentation.IsBusy));
            Assert.Equal("Open", (string)ServerEstimate(office.Id)["Status"]);
            Assert.Equal("Open", presentation.Estimate.Status);
        }

        /// <summary>
        /// Rows: a Declined estimate cannot be approved (allowed from Open or Submitted), and an
        /// Approved one cannot be declined (allowed from Open, Submitted or Expired). An Open
        /// estimate made without an appointment cannot be completed.
        /// </summary>
        [Theory]
        [InlineData("Declined", "Approve", "Approved", "Open,Submitted")]
        [InlineData("Approved", "Decline", "Declined", "Open,Submitted,Expired")]
        [InlineData("Open", "Complete", null, null)]
        public void PresentationRefusesWhatTheEstimatesStateDoesNotAllow(string status, string action, string target, string allowed)
        {
            var office = OfficeEstimate(status);
            SyncDashboard();
            var presentation = Present(office.Number);

            ClearAlert();
            (action == "Approve" ? presentation.ApproveEstimateCommand : action == "Decline" ? presentation.DeclineEstimateCommand : presentation.CompleteEstimateCommand).Execute(null);

            // For the first row the expected text is EstimateStatusValidationFailed formatted with
            // Declined, Approved and Open,Submitted. A null target selects the completion error
            // instead.
            var expected = target != null ? string.Format(AppResources.EstimateStatusValidationFailed, status, target, allowed) : AppResources.CanNotCompleteEstimateError;
            Assert.True(AppFixture.WaitFor(() => UserDialogs.LastAlert == expected));
            // The refused action leaves the server's status as it was.
            Assert.Equal(status, (string)ServerEstimate(office.Id)["Status"]);
        }

        [Fact]
        public void CompletingAnAppointmentEstimateSendsItForReview()
        {
            // The technician's appointment, dated yesterday, makes this an appointment estimate
            // that can be completed.
            var office = OfficeEstimate("Open", withAppointment: true);
            SyncDashboard();
            var presentation = Present(office.Number);
            Assert.True(presentation.IsEstimateAppointment);

            // The completion confirm is answered yes in advance.
            UserDialogs.QueueConfirmAnswer(true);
            presentation.CompleteEstimateCommand.Execute(null);

            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is EstimatesView));
            // The single appointment ends completed with sub-status readyForReview, the app
            // returns to the list, and the estimate is no longer stored on the device.
            var appointment = ServerEstimate(office.Id)["UserAppointments"].Single();
            Assert.Equal("completed", (string)appointment["Status"]);
            Assert.Equal("readyForReview", (string)appointment["SubStatus"]);
            Assert.Null(AppFixture.OnMain(() => DataManager.Instance.EstimateService.GetEstimateWithOptions(office.Id)));
        }

        [Fact]
        public void WarrantyOfThePresentedEstimateShowsItsTerms()
        {
            var presentation = Present("EST-2001");
            // EST-2001 has warranty terms, so the command opens them, and their HTML must start
            // with the expected sentence.
            Assert.True(presentation.IsWarrantyTermsExist);

            presentation.WarrantyCommand.Execute(null);

            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is WarrantyTermsView));
            Assert.StartsWith("This estimate is valid for 30 days.", ((WarrantyTermsViewModel)fixture.ShownPage.BindingContext).Content.Html);
        }

        // ------------------------------------------------------------ convert, merge, email

        [Fact]
        public void ConvertingAnApprovedEstimateCreatesAWorkOrderAndShowsIt()
        {
            // Two appointments, each with a new ID, so the converted work order must carry two
            // distinct ones. created and appointments stay null until the conversion is seen, so
            // finally releases nothing if the test fails earlier.
            var office = OfficeEstimate("Approved", withAppointment: true, secondAppointment: true);
            SyncDashboard();
            var presentation = Present(office.Number);
            Guid? created = null;
            JToken appointments = null;
            try
            {
                presentation.ConvertEstimateCommand.Execute(null);
                Assert.True(AppFixture.WaitFor(() => presentation.ConvertPopUp));
                ClearAlert();
                // Converting before the comment and promised time are filled raises the
                // required-fields alert.
                presentation.ConvertToWorkOrderCommand.Execute(null);
                Assert.True(AppFixture.WaitFor(() => UserDialogs.LastAlert == AppResources.AllFieldsAreRequiredAlert));

                presentation.DispatchComment = "Install the new condenser";
                // Afternoon is picked by name from the offered promised-time types, and copy all
                // takes every line.
                presentation.SelectedPromisedTimeType = presentation.PromisedTimeTypes.First(t => t.Name == "Afternoon");
                presentation.RadioCopyAllCheckedCommand.Execute(null);
                presentation.ConvertToWorkOrderCommand.Execute(null);

                Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is CustomerInfoView));
                // The new work order is found by the estimate it came from; its ID and
                // appointments are kept for the release in finally.
                var workOrder = Store("workorders").Single(w => (string)w["ConvertedFromEstimateID"] == office.Id.ToString());
                created = (Guid)workOrder["ID"];
                appointments = workOrder["UserAppointments"];
                Assert.Equal("Install the new condenser", (string)workOrder["DispatchComment"]);
                Assert.Equal(new[] { "Install A/C condenser, 2.5 ton", "Run capacitor 45/5 MFD" }, workOrder["Items"].Select(i => (string)i["Description"]));
                // The estimate becomes Converted, and the customer information shown is that of
                // the new work order.
                Assert.Equal("Converted", (string)ServerEstimate(office.Id)["Status"]);
                Assert.Equal(2, appointments.Select(a => (string)a["ID"]).Distinct().Count());
                var info = (CustomerInfoViewModel)fixture.ShownPage.BindingContext;
                Assert.True(AppFixture.WaitFor(() => info.WorkOrderData?.ID == created));
            }
            finally { if (created != null) foreach (var a in appointments) Release(created.Value, (string)a["ID"]); }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MergingAnApprovedEstimateAddsItsLinesToTheWorkOrder(bool serverAnswers)
        {
            // The merge target is the test's own work order, released at the end whether or not
            // the merge ran.
            var office = OfficeWorkOrder();
            try
            {
                SyncDashboard();
                var option = NewEstimate(office.Number);
                AddFromPriceBook(option, AcCheck, 1);
                // The estimate is saved as new, then presented from its Total tab once Present is
                // visible, and signed and approved there, so the merge starts from an approved
                // estimate.
                SaveNew(option);
                option.TotalTabCommand.Execute(null);
                Assert.True(AppFixture.WaitFor(() => option.IsPresentVisible));
                option.PresentEstimateCommand.Execute(null);
                Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is EstimatePresentationView));
                var presentation = (EstimatePresentationViewModel)fixture.ShownPage.BindingContext;
                Assert.True(AppFixture.WaitFor(() => presentation.TotalAmount > 0 && !presentation.IsBusy));
                Sign(presentation.CustomerSignaturePopUpCommand, () => presentation.SignatureText, presentation.SignatureAcceptPopupCommand);
                presentation.ApproveEstimateCommand.Execute(null);
                Assert.True(AppFixture.WaitFor(() => presentation.IsEstimateApproved && !presentation.IsBusy));

                presentation.MergeEstimateCommand.Execute(null);
                Assert.True(AppFixture.WaitFor(() => presentation.MergePopUp));
                presentation.RadioCopyAllCheckedCommand.Execute(null);
                // With the server unreachable the merge fails with an alert. The estimate's status
                // stays other than the Converted status, both on the device and in the
                // presentation, and the test ends there.
                if (!serverAnswers)
                {
                    // The estimate's save is refused: it stays as it was, here and on the device.
                    ClearAlert();
                    AppFixture.ServerUnreachable(() =>
                    {
                        presentation.MergeToWorkOrderCommand.Execute(null);
                        Assert.True(AppFixture.WaitFor(() => UserDialogs.LastAlert == AppResources.ConvertWorkOrderFailed));
                    });
                    var converted = AppFixture.OnMain(() => DataManager.Instance.EstimateService.GetEstimateStatus("Converted"));
                    Assert.NotEqual(converted.ID, AppFixture.OnMain(() => DataManager.Instance.EstimateService.GetWithChildren(option.Estimate.ID)).StatusID);
                    Assert.NotEqual(converted.ID, presentation.Estimate.StatusID);
                    return;
                }
                presentation.MergeToWorkOrderCommand.Execute(null);

                Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is CustomerInfoView));
                // The work order now holds the estimate's AcCheck line, marked with the estimate's
                // ID, next to its own Diagnostic fee line.
                var lines = Store("workorders").Single(w => (string)w["ID"] == office.Id.ToString())["Items"];
                Assert.Contains(lines, l => (string)l["PriceBookItemID"] == AcCheck && (string)l["ConvertedFromEstimateID"] == option.Estimate.ID.ToString());
                Assert.Contains(lines, l => (string)l["Description"] == "Diagnostic fee");
                var merged = ServerEstimate(option.Estimate.ID);
                // The merged estimate turns Converted and names the work order it went into.
                Assert.Equal("Converted", (string)merged["Status"]);
                Assert.Equal(office.Id.ToString(), (string)merged["MergedIntoWorkTicketId"]);
            }
            finally { Release(office.Id); }
        }

        [Fact]
        public void EmailingAnEstimateSendsItAndMarksItSubmitted()
        {
            var office = OfficeEstimate("Open");
            SyncDashboard();
            var list = OpenEstimates();

            // The email page opens prefilled: its subject contains the estimate's number and its
            // To field holds the customer's address.
            RowAction(list, office.Number, AppResources.MBEmail);
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is EmailView));
            var email = (EmailViewModel)fixture.ShownPage.BindingContext;
            Assert.True(AppFixture.WaitFor(() => !email.IsBusy && email.Subject.Value?.Contains(office.Number) == true));
            Assert.Equal("margaret.chen@example.com", email.ToEmail.Value);
            // Sending returns to the list and records one email on the server about this estimate,
            // with a PDF named after its number. It also marks the row Submitted.
            email.SendEmailCommand.Execute(null);

            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is EstimatesView));
            var sent = Store("emails").Single(m => (string)m["About"] == "estimate " + office.Id);
            Assert.Equal($"Estimate-{office.Number}.pdf", (string)sent["Attachments"][0]["Name"]);
            Assert.True(AppFixture.WaitFor(() => list.Estimates.First(e => e.EstimateNo == office.Number).StatusCode == "Submitted"));
        }
    }
}
