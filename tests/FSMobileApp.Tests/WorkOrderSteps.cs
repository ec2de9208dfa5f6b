/*
 * Test helpers that create work orders on the server through its HTTP API and drive the app's view
 * models to the pages under test. Call is the single path to the server: it sends the signed-in
 * user's token, fails the test on any non-success status and parses the reply as JSON. Line,
 * Material and AirFilterMaterial build JSON lines that NewWorkOrder numbers, ties to a new ticket
 * id, posts and records in the static Created list until ReleaseCreated hands them back. The
 * fixture extensions sign in, sync until the ticket is listed, select it and open a page through
 * the More menu, waiting each time for a non-busy page of the expected type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows.Input;
using Acr.UserDialogs;
using FSMobileApp.Services.Configuration;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using FSMobileApp.Views.Templates;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace FSMobileApp.Tests
{
    /// <summary>
    /// The way a user reaches a work order for the work-order details, materials and photos tests:
    /// signed in, today's appointment opened from the dashboard, then the More menu. Tests that change a work order make their own on the server first (POST
    /// workorder/create, an appointment for the signed-in user) and pull it onto the dashboard.
    /// </summary>
    internal static class WorkOrderSteps
    {
        /// <summary>
        /// Work-status ids for lines; Approved is the default work status Line gives a new line.
        /// </summary>
        public const string Approved = "d0000012-0000-4000-8000-000000000001";
        public const string Completed = "d0000012-0000-4000-8000-000000000003";
        public const string Diagnostic = "f2000000-0000-4000-8000-000000000002";     // LAB-DIAG, labour, 89
        public const string LabourHour = "f2000000-0000-4000-8000-000000000001";     // LAB-HR, labour, 95
        public const string TuneUp = "f2000000-0000-4000-8000-000000000003";         // SVC-TUNEUP, service, 149
        public const string AcCheck = "f2000000-0000-4000-8000-000000000004";        // SVC-ACCHK, service, 129
        public const string AirFilter = "f2000000-0000-4000-8000-000000000005";      // FLT-1625, material, 18.50
        public const string GoldPlan = "f2000000-0000-4000-8000-000000000008";       // SA-GOLD, agreement, 199
        public const string AlvarezSite = "1c000000-0000-4000-8000-000000000003";    // no equipment, no agreement
        public const string ChenSite = "1c000000-0000-4000-8000-000000000001";       // two pieces of equipment, the Gold plan
        public const string Furnace = "1d000000-0000-4000-8000-000000000001";        // Chen residence equipment
        public const string Warehouse = "b0000000-0000-4000-8000-000000000003";      // WH1, bob's default location

        /// <summary>
        /// Maps each job site NewWorkOrder accepts to its customer id; any other site makes
        /// NewWorkOrder throw KeyNotFoundException when it builds the order.
        /// </summary>
        private static readonly Dictionary<string, string> Customers = new Dictionary<string, string>
        {
            [AlvarezSite] = "1a000000-0000-4000-8000-000000000003",
            [ChenSite] = "1a000000-0000-4000-8000-000000000001",
        };

        /// <summary>
        /// Read from the environment at each use; paths are appended with no separator and none of
        /// them starts with a slash, so the value must end with one.
        /// </summary>
        public static string Api => Environment.GetEnvironmentVariable("FSMOBILE_API_URL");

        /// <summary>
        /// Sends one synchronous request and returns the parsed JSON reply; a failing status fails
        /// the calling test with the response body as the assertion message.
        /// </summary>
        public static JToken Call(HttpMethod method, string path, JToken body = null)
        {
            // A fresh client per call, disposed when the call ends.
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(method, Api + path);
                // The raw token is the whole header value, with no scheme prefix, which
                // TryAddWithoutValidation allows; a null UserInfo here throws, so Call needs a
                // signed-in user.
                request.Headers.TryAddWithoutValidation("Authorization", ViewModelLocator.Resolve<IConfigurationService>().UserInfo.Token);
                if (body != null)
                    request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
                // Blocking send and read keep the helper synchronous for test code that runs step
                // by step.
                var response = client.Send(request);
                var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                Assert.True(response.IsSuccessStatusCode, text);
                return JToken.Parse(text);
            }
        }

        /// <summary>
        /// GETs _store/&lt;set&gt;; the cast throws InvalidCastException when the reply is not a
        /// JSON array.
        /// </summary>
        public static JArray ServerSet(string set) => (JArray)Call(HttpMethod.Get, "_store/" + set);

        /// <summary>
        /// Single fails when the number matches no work order or more than one.
        /// </summary>
        public static JObject ServerWorkOrder(string ticketNumber) =>
            ServerSet("workorders").OfType<JObject>().Single(w => (string)w["TicketNumber"] == ticketNumber);

        /// <summary>A work-order line of a price-book item.</summary>
        public static JObject Line(string priceBookItemId, string description, decimal price, decimal quantity = 1, string workStatus = Approved) => new JObject
        {
            ["ID"] = Guid.NewGuid().ToString(),
            ["Description"] = description,
            ["Price"] = price,
            ["OriginalPrice"] = price,
            ["Quantity"] = quantity,
            ["TotalPrice"] = price * quantity,
            ["Note"] = "",
            ["IsTaxable"] = false,
            ["StatusID"] = "d0000013-0000-4000-8000-000000000001",
            ["WorkStatusID"] = workStatus,
            ["PriceBookItemID"] = priceBookItemId,
            ["EquipmentPriceBookItemLites"] = new JArray(),
        };

        /// <summary>A required-material line: the air filter, taken from the warehouse.</summary>
        public static JObject AirFilterMaterial(decimal required, decimal issue = 0, decimal issued = 0, JObject parent = null) =>
            Material("f6000000-0000-4000-8000-000000000001", "FLT-1625", "Air filter 16x25x1", required, issue, issued, parent);

        /// <summary>A required-material line of an item, taken from the warehouse.</summary>
        public static JObject Material(string itemId, string itemNo, string description, decimal required, decimal issue = 0, decimal issued = 0, JObject parent = null) => new JObject
        {
            ["ID"] = Guid.NewGuid().ToString(),
            ["ItemNo"] = itemNo,
            ["Description"] = description,
            ["LocationMnemonic"] = "WH1",
            ["Location"] = "Main warehouse",
            ["LocationID"] = Warehouse,
            ["Required"] = required,
            ["Issue"] = issue,
            ["IssuedQty"] = issued,
            ["Note"] = "",
            ["InitialRequired"] = (int)required,
            ["Returnable"] = true,
            ["ItemId"] = itemId,
            ["UOMID"] = "d0000014-0000-4000-8000-000000000001",
            ["ParentPriceBookItemID"] = (string)parent?["ID"],
            ["ParentDescription"] = (string)parent?["Description"],
            ["ParentLineCounter"] = parent == null ? null : "1",
            ["LocationStockInfo"] = new JArray(),
        };

        /// <summary>A work order on the server for the signed-in user, today; returns its number.</summary>
        public static string NewWorkOrder(string jobSiteId, IEnumerable<JObject> lines, IEnumerable<JObject> materials = null, string issue = "Water heater pilot goes out.")
        {
            // The ticket id is made here, not by the server, so every line, material and the
            // payment can carry it as TicketID before the POST.
            var id = Guid.NewGuid().ToString();
            // Invariant date format, so the promised and dispatched dates are today's date in
            // yyyy-MM-dd with a 07:00 to 08:00 dispatch window.
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            var items = new JArray();
            var counter = 0;
            foreach (var line in lines)
            {
                // LineCounter starts at 1 and is written into the caller's JObject; lines and
                // materials are numbered separately, each from 1.
                line["LineCounter"] = ++counter;
                line["TicketID"] = id;
                items.Add(line);
            }
            var parts = new JArray();
            counter = 0;
            // A null materials list posts an empty MaterialItems array.
            foreach (var material in materials ?? Enumerable.Empty<JObject>())
            {
                material["LineCounter"] = ++counter;
                material["TicketID"] = id;
                parts.Add(material);
            }
            // Only lines count toward TotalApprovedPrice: Line(Diagnostic, "Diag", 89) plus
            // Line(AirFilter, "Filter", 18.50m, 2) gives 89 + 37.00 = 126.00, whatever materials
            // are passed.
            var total = items.Sum(i => (decimal)i["TotalPrice"]);
            var wo = new JObject
            {
                ["ID"] = id,
                ["JobSiteID"] = jobSiteId,
                ["CustomerID"] = Customers[jobSiteId],
                ["Issue"] = issue,
                ["DispatchComment"] = "",
                ["PromisedDate"] = today,
                ["DispatchedStartDate"] = today + "T07:00:00",
                ["DispatchedEndDate"] = today + "T08:00:00",
                ["RequestedBy"] = "Dispatch",
                ["CustomerName"] = "Dispatch",
                ["DepartmentID"] = "e6000000-0000-4000-8000-000000000001",
                ["Items"] = items,
                ["MaterialItems"] = parts,
                ["Payment"] = new JObject
                {
                    ["ID"] = Guid.NewGuid().ToString(),
                    ["TotalApprovedPrice"] = total,
                    ["InvoiceComment"] = "",
                    ["TaxGroupID"] = "e0000000-0000-4000-8000-000000000002",
                    ["TicketID"] = id,
                    ["PaidDetails"] = new JArray(),
                },
            };
            // Recorded before the POST, so ReleaseCreated also sees the id when the create call
            // fails its assertion.
            Created.Add(id);
            return (string)Call(HttpMethod.Post, "workorder/create", wo)["TicketNumber"];
        }

        /// <summary>
        /// Static, so it is shared by all tests in the process until ReleaseCreated clears it.
        /// </summary>
        private static readonly List<string> Created = new List<string>();

        /// <summary>
        /// The work orders made by a test handed back to the office (PUT workorder Action=Release),
        /// so they leave the user's dashboard and the next sync does not carry them.
        /// </summary>
        public static void ReleaseCreated()
        {
            // The Release calls need a token, so they run only while a user is signed in; each one
            // goes through Call and fails the test on a non-success reply.
            if (ViewModelLocator.Resolve<IConfigurationService>().UserInfo?.Token != null)
                foreach (var id in Created)
                    Call(HttpMethod.Put, "workorder?Action=Release", new JObject { ["ID"] = id });
            // Cleared even when signed out, in which case the ids are dropped without being
            // released.
            Created.Clear();
        }

        public static T WaitForPage<TPage, T>(this AppFixture fixture) where TPage : Page where T : ViewModelBase
        {
            // The && puts the cast after the type check, so the view model is read only from a
            // page of the expected type; the failure message names the page actually shown and the
            // last alert.
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is TPage && !((ViewModelBase)fixture.ShownPage.BindingContext).IsBusy),
                $"expected {typeof(TPage).Name}, shown {fixture.ShownPage?.GetType().Name}; last alert: {UserDialogs.LastAlert}");
            return (T)fixture.ShownPage.BindingContext;
        }

        /// <summary>Signs in, opens the ticket's appointment from the dashboard (syncing first when it is new): the customer page.</summary>
        public static CustomerInfoViewModel OpenAppointment(this AppFixture fixture, string user, string password, string ticketNumber)
        {
            // The returned dashboard view model is polled directly below.
            var dashboard = fixture.SignInAndSetUp(user, password);
            // The comparison with true turns a null ticket list into false.
            Func<bool> listed = () => dashboard.MockTickets?.Any(t => t.TicketNumber == ticketNumber) == true;
            // At most three syncs: none when the ticket is listed once the dashboard is idle. For
            // a ticket created after sign-in, the first check is false, one sync runs and the wait
            // ends when it appears. A timed-out idle wait also starts another sync.
            for (var i = 0; i < 3 && !(AppFixture.WaitFor(() => !dashboard.IsBusy) && listed()); i++)
            {
                dashboard.SyncDataCommand.Execute(true);
                AppFixture.WaitFor(() => listed() && !dashboard.IsBusy);
            }
            // After three syncs without the ticket, the test fails here with its number.
            Assert.True(listed(), $"{ticketNumber} is not on the dashboard");
            var ticket = dashboard.MockTickets.First(t => t.TicketNumber == ticketNumber);
            // Selection happens through Index; the wait below lets TicketId follow it before the
            // detail command runs.
            dashboard.Index = dashboard.MockTickets.IndexOf(ticket);
            Assert.True(AppFixture.WaitFor(() => dashboard.TicketId == ticket.ID));
            dashboard.OpenWorkOrderDetailCommand.Execute(null);
            return fixture.WaitForPage<CustomerInfoView, CustomerInfoViewModel>();
        }

        /// <summary>The appointment, then More → Work order details.</summary>
        public static WorkOrderDetailsViewModel OpenDetails(this AppFixture fixture, string user, string password, string ticketNumber)
        {
            fixture.OpenAppointment(user, password, ticketNumber).MBWorkOrderDetailsCommand.Execute(null);
            var details = fixture.WaitForPage<WorkOrderDetailsView, WorkOrderDetailsViewModel>();
            // The title prefix confirms the page loaded this ticket and not another.
            Assert.StartsWith(ticketNumber + " - ", details.PageTitle);
            return details;
        }

        /// <summary>The appointment, then More → Materials required.</summary>
        public static MaterialsRequiredViewModel OpenMaterials(this AppFixture fixture, string user, string password, string ticketNumber)
        {
            fixture.OpenAppointment(user, password, ticketNumber).MBMaterialsRequiredCommand.Execute(null);
            var materials = fixture.WaitForPage<MaterialsRequiredView, MaterialsRequiredViewModel>();
            Assert.StartsWith(ticketNumber + " - ", materials.PageTitle);
            return materials;
        }

        /// <summary>The page's long-text popup: the text typed, Done tapped.</summary>
        public static void TypeInPopup(Page page, string popupName, string text)
        {
            // Looks up the popup by name first; when that returns null, the page must hold exactly
            // one LongTextEditor, or Single throws.
            var popup = page.FindByName<LongTextEditor>(popupName) ?? Tree(page).OfType<LongTextEditor>().Single();
            // Sets the editor text, then raises Done's click as a tap would.
            popup.FindByName<Editor>("UserTextEditorAndroid").Text = text;
            ((IButtonController)popup.FindByName<Button>("DoneBtn")).SendClicked();
        }

        /// <summary>
        /// Root first, then each logical child's subtree in order, depth-first and evaluated
        /// lazily.
        /// </summary>
        public static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// First throws InvalidOperationException when no element of type T has the id.
        /// </summary>
        public static T Find<T>(Element root, string automationId) where T : Element =>
            Tree(root).OfType<T>().First(e => e.AutomationId == automationId);

        /// <summary>
        /// Sets the static LastAlert to null through reflection, so a later AlertShown cannot match
        /// an alert from an earlier step.
        /// </summary>
        public static void ForgetLastAlert() => typeof(UserDialogs).GetProperty(nameof(UserDialogs.LastAlert)).SetValue(null, null);

        /// <summary>
        /// True once the latest alert text equals the message exactly, false if WaitFor gives up.
        /// </summary>
        public static bool AlertShown(string message) => AppFixture.WaitFor(() => UserDialogs.LastAlert == message);

        /// <summary>
        /// Offline sets the headless device's access to None; going back online sets it to null.
        /// </summary>
        public static void Offline(bool offline) =>
            Xamarin.Essentials.HeadlessDevice.NetworkAccess = offline ? Xamarin.Essentials.NetworkAccess.None : (Xamarin.Essentials.NetworkAccess?)null;
    }
}
