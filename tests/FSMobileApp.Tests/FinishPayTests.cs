/*
 * Drives the app's finish-and-pay screen end to end through its view models and commands, and
 * checks the outcome both in the app and on the test server's stores. Each test signs in through
 * the shared fixture, opens a ticket from the dashboard and walks CustomerInfo → FinishPay, then
 * reaches the tax, discount, payment, signature, document, email and completion paths. Tests that
 * change server data first post a fresh work order, record it in the static `created` list and
 * sync it onto the dashboard. Dispose releases any of those whose appointment is still open.
 * Offline cases flip the headless device's network access and always restore it in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows.Input;
using Acr.UserDialogs;
using EvleLio.Utils;
using EvleLio.Utils.Connection;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Configuration;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using FSMobileApp.Views.Templates;
using Newtonsoft.Json.Linq;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace FSMobileApp.Tests
{
    /// <summary>
    /// Finish and pay: today's appointment opened from the dashboard, More → Finish &amp; Pay.
    /// Bob's WO-1003 serves the tests that change nothing on the server; the others make their own
    /// work order on the server first (POST workorder/create, the signed-in user's appointment) and
    /// pull it onto the dashboard with its sync; those still open at the end are handed back to the
    /// office (PUT workorder Action=Release), so they leave the user's dashboard.
    /// </summary>
    [Collection("app")]
    public class FinishPayTests : IDisposable
    {
        /// <summary>
        /// Work status ID that Line gives each new service line; MarkAllCompleted and the save
        /// tests expect items to move from this to Completed.
        /// </summary>
        private const string Approved = "d0000012-0000-4000-8000-000000000001";
        private const string Completed = "d0000012-0000-4000-8000-000000000003";
        /// <summary>
        /// The tax group every new work order starts with; the tax test expects the selector to
        /// show it selected before switching to SpringfieldTax.
        /// </summary>
        private const string TaxExempt = "e0000000-0000-4000-8000-000000000002";
        private const string SpringfieldTax = "e0000000-0000-4000-8000-000000000001";
        /// <summary>
        /// Warehouse and AirFilter together key the local inventory row that LocalStock reads and
        /// WithMaterial issues from.
        /// </summary>
        private const string Warehouse = "b0000000-0000-4000-8000-000000000003";
        private const string AirFilter = "f6000000-0000-4000-8000-000000000001";

        private readonly AppFixture fixture;

        public FinishPayTests(AppFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Static, so the list is shared by every instance xUnit creates. It pairs each created
        /// work order ID with the token of the user who created it, because the signed-in user can
        /// differ by the time Dispose runs.
        /// </summary>
        private static readonly List<(string Id, string Token)> created = new List<(string Id, string Token)>();

        /// <summary>
        /// xUnit calls this after each test. Every work order recorded since the last clear is
        /// looked up with its creator's token; `Single` throws if that order is not on the server.
        /// </summary>
        public void Dispose()
        {
            foreach (var (id, token) in created)
            {
                var wo = ((JArray)Call(HttpMethod.Get, "_store/workorders", token: token)).Single(w => (string)w["ID"] == id);
                // Only orders that still have an open appointment are released. Completed ones
                // already left the dashboard and keep their state.
                if (wo["UserAppointments"].Any(a => (string)a["Status"] == "open"))
                    Call(HttpMethod.Put, "workorder?Action=Release", new JObject { ["ID"] = id }, token);
            }
            // Cleared so the next test does not try to release the same orders again.
            created.Clear();
        }

        // ------------------------------------------------------------------ helpers

        private static void Run(ICommand command, object parameter = null) => command.Execute(parameter);

        /// <summary>
        /// Waits until the fixture shows a page of type TPage whose binding context is not busy,
        /// then returns that view model. The failure message names the page actually shown and the
        /// last alert, which is usually why navigation stopped. The cast assumes every page's
        /// BindingContext derives from ViewModelBase.
        /// </summary>
        private T WaitForPage<TPage, T>() where TPage : Page where T : ViewModelBase
        {
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is TPage && !((ViewModelBase)fixture.ShownPage.BindingContext).IsBusy),
                $"expected {typeof(TPage).Name}, shown {fixture.ShownPage?.GetType().Name}; last alert: {UserDialogs.LastAlert}");
            return (T)fixture.ShownPage.BindingContext;
        }

        /// <summary>
        /// LastAlert is reset through reflection, which also reaches a setter the test cannot call
        /// directly. Without this, AlertShown could match an identical alert left over from an
        /// earlier step.
        /// </summary>
        private static void ForgetLastAlert() => typeof(UserDialogs).GetProperty(nameof(UserDialogs.LastAlert)).SetValue(null, null);

        /// <summary>
        /// Polls until the most recent alert equals the message. Callers clear it first with
        /// ForgetLastAlert so only a new alert counts.
        /// </summary>
        private static bool AlertShown(string message) => AppFixture.WaitFor(() => UserDialogs.LastAlert == message);

        /// <summary>
        /// Walks the logical tree depth-first, with the element first and then each child's subtree
        /// in order.
        /// </summary>
        private static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// First throws when no element of type T carries the AutomationId, so a missing control
        /// fails the test at the lookup.
        /// </summary>
        private static T Find<T>(Element root, string automationId) where T : Element =>
            Tree(root).OfType<T>().First(e => e.AutomationId == automationId);

        private static string Api => Environment.GetEnvironmentVariable("FSMOBILE_API_URL");

        /// <summary>
        /// Token of whoever is signed in now; Call uses it unless a token is passed in.
        /// </summary>
        private static string Token => ViewModelLocator.Resolve<IConfigurationService>().UserInfo.Token;

        /// <summary>
        /// Sends a synchronous request to the test server, with the raw token in the Authorization
        /// header and JSON when a body is given. A non-success status fails the test, with the
        /// response text as the message. Otherwise the text is parsed as JSON.
        /// </summary>
        private static JToken Call(HttpMethod method, string path, JToken body = null, string token = null)
        {
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(method, Api + path);
                request.Headers.TryAddWithoutValidation("Authorization", token ?? Token);
                if (body != null)
                    request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
                var response = client.Send(request);
                var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                Assert.True(response.IsSuccessStatusCode, text);
                return JToken.Parse(text);
            }
        }

        /// <summary>
        /// Reads the server's work order store as the signed-in user and returns the one with this
        /// ticket number; Single fails on none or on duplicates.
        /// </summary>
        private static JObject ServerWorkOrder(string ticketNumber) =>
            ((JArray)Call(HttpMethod.Get, "_store/workorders")).OfType<JObject>().Single(w => (string)w["TicketNumber"] == ticketNumber);

        /// <summary>
        /// One approved, taxable service line of quantity 1. Price, OriginalPrice and TotalPrice
        /// are all set to the given price, so the line total equals the price passed in.
        /// </summary>
        private static JObject Line(string ticketId, int counter, decimal price) => new JObject
        {
            ["ID"] = Guid.NewGuid().ToString(),
            ["LineCounter"] = counter,
            ["Description"] = "Water heater service",
            ["Price"] = price,
            ["OriginalPrice"] = price,
            ["Quantity"] = 1,
            ["TotalPrice"] = price,
            ["Note"] = "",
            ["IsTaxable"] = true,
            ["TicketID"] = ticketId,
            ["StatusID"] = "d0000013-0000-4000-8000-000000000001",
            ["WorkStatusID"] = Approved,
            ["PriceBookItemID"] = "f2000000-0000-4000-8000-000000000003",
            ["EquipmentPriceBookItemLites"] = new JArray(),
        };

        /// <summary>
        /// A work order for the signed-in user at Tom Alvarez's site, its service lines adding up to
        /// the price given (a negative total as a line of 20 and a credit line).
        /// </summary>
        private static string NewWorkOrder(decimal price, Action<JObject> change = null)
        {
            // The ID is made here, not by the server, so the lines, the payment and the `created`
            // entry can all refer to it before the POST.
            var id = Guid.NewGuid().ToString();
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            // The appointment is dispatched for today 09:00–11:00, which the dashboard sync then
            // picks up. For price < 0 the items are a line of 20 and a line of price − 20: for −50
            // that is 20 and −70, which sum to −50, with TotalApprovedPrice still −50.
            var wo = new JObject
            {
                ["ID"] = id,
                ["JobSiteID"] = "1c000000-0000-4000-8000-000000000003",
                ["CustomerID"] = "1a000000-0000-4000-8000-000000000003",
                ["Issue"] = "Water heater pilot goes out.",
                ["DispatchComment"] = "",
                ["PromisedDate"] = today,
                ["DispatchedStartDate"] = today + "T09:00:00",
                ["DispatchedEndDate"] = today + "T11:00:00",
                ["RequestedBy"] = "Tom Alvarez",
                ["CustomerName"] = "Tom Alvarez",
                ["DepartmentID"] = "e6000000-0000-4000-8000-000000000001",
                ["Items"] = price < 0 ? new JArray(Line(id, 1, 20), Line(id, 2, price - 20)) : new JArray(Line(id, 1, price)),
                ["MaterialItems"] = new JArray(),
                ["Payment"] = new JObject
                {
                    ["ID"] = Guid.NewGuid().ToString(),
                    ["TotalApprovedPrice"] = price,
                    ["InvoiceComment"] = "",
                    ["TaxGroupID"] = TaxExempt,
                    ["TicketID"] = id,
                    ["PaidDetails"] = new JArray(),
                },
            };
            // The caller's change runs last, so it can override any field above, add a discount or
            // materials, or alter a line.
            change?.Invoke(wo);
            // Recorded before posting, with the token of the user signed in now, so Dispose can
            // find the order and release it as that user.
            created.Add((id, Token));
            // The server assigns the ticket number. Callers use it to find the order on the
            // dashboard and in the store.
            return (string)Call(HttpMethod.Post, "workorder/create", wo)["TicketNumber"];
        }

        /// <summary>Signs in, opens the ticket's appointment from the dashboard (syncing it first when it is new), then More → Finish &amp; Pay.</summary>
        private FinishPayViewModel OpenFinishPay(string user, string password, string ticketNumber = null, Func<string> create = null)
        {
            // Either ticketNumber or create must be supplied; with neither, create() is called on
            // null.
            var dashboard = fixture.SignInAndSetUp(user, password);
            ticketNumber = ticketNumber ?? create();
            // MockTickets can be null before the first load, hence the `== true` comparison.
            Func<bool> listed = () => dashboard.MockTickets?.Any(t => t.TicketNumber == ticketNumber) == true;
            // Up to three rounds. A round runs only if, after waiting for the dashboard to go
            // idle, the ticket is still not listed. An existing ticket that is already shown
            // therefore needs no sync, while a freshly created one usually needs one.
            for (var i = 0; i < 3 && !(AppFixture.WaitFor(() => !dashboard.IsBusy) && listed()); i++)
            {
                // The sync command's true argument is passed through unchanged to the dashboard
                // command.
                Run(dashboard.SyncDataCommand, true);
                AppFixture.WaitFor(() => listed() && !dashboard.IsBusy);
            }
            Assert.True(listed(), $"{ticketNumber} is not on the dashboard");
            var ticket = dashboard.MockTickets.First(t => t.TicketNumber == ticketNumber);
            // Selecting by index sets the dashboard's TicketId asynchronously. The wait below
            // makes sure the detail command opens this ticket and not the previously selected one.
            dashboard.Index = dashboard.MockTickets.IndexOf(ticket);
            Assert.True(AppFixture.WaitFor(() => dashboard.TicketId == ticket.ID));
            Run(dashboard.OpenWorkOrderDetailCommand);
            var customerInfo = WaitForPage<CustomerInfoView, CustomerInfoViewModel>();
            Run(customerInfo.MBFinishPayCommand);
            var finish = WaitForPage<FinishPayView, FinishPayViewModel>();
            // Confirms the finish page was opened for the selected ticket, not for one left over
            // from an earlier test.
            Assert.Equal(ticket.ID, finish.TicketID);
            return finish;
        }

        /// <summary>
        /// Creates the work order after sign-in, inside OpenFinishPay, so NewWorkOrder records the
        /// token of the user who will see it.
        /// </summary>
        private FinishPayViewModel OpenNewFinishPay(decimal price, Action<JObject> change = null, string user = "bob", string password = "bob123") =>
            OpenFinishPay(user, password, create: () => NewWorkOrder(price, change));

        /// <summary>Pay → the payment page; the method chosen by its tile, the amount typed, Submit.</summary>
        private PaymentViewModel OpenPayment(FinishPayViewModel finish)
        {
            Run(finish.PayCommand);
            return WaitForPage<PaymentView, PaymentViewModel>();
        }

        /// <summary>
        /// Searches the method tiles on every options page. It returns null when the company does
        /// not offer the method, which the card test relies on.
        /// </summary>
        private static PaymentMethods Method(PaymentViewModel payment, PaymentMethod method) =>
            payment.PaymentOptionsPages.SelectMany(p => p.PaymentMethods).FirstOrDefault(m => m.PaymentMethod == method);

        /// <summary>
        /// Remembers how many payments exist, enters the amount, lets `fill` add or override
        /// fields, submits, and waits for the list to grow by exactly one. A submit that fails
        /// validation therefore fails here and not later.
        /// </summary>
        private void Pay(FinishPayViewModel finish, PaymentMethod method, decimal amount, Action<PaidDetail> fill = null)
        {
            var paid = finish.WorkOrderData.Payment.PaidDetails.Count;
            var payment = OpenPayment(finish);
            Run(payment.SelectPaymentCommand, Method(payment, method));
            payment.PaidDetail.Amount = amount;
            fill?.Invoke(payment.PaidDetail);
            Run(payment.SubmitPaymentCommand);
            WaitForPage<FinishPayView, FinishPayViewModel>();
            Assert.True(AppFixture.WaitFor(() => finish.WorkOrderData.Payment.PaidDetails.Count == paid + 1));
        }

        /// <summary>The discount label → the discount selector.</summary>
        private DiscountSelectorViewModel OpenDiscounts(FinishPayViewModel finish)
        {
            Run(finish.DiscountSelectionCommand);
            return WaitForPage<DiscountSelectorView, DiscountSelectorViewModel>();
        }

        /// <summary>The discount's edit popup: the amount typed, then Save.</summary>
        private static void TypeDiscountAmount(DiscountSelectorViewModel discounts, Discount discount, int amount)
        {
            // The amount takes effect only through the edit popup: open it for the discount, set
            // DiscountAmount, then Save with the same discount.
            Run(discounts.EditDiscountCommand, discount);
            discounts.DiscountAmount = amount;
            Run(discounts.SavePopupCommand, discount);
        }

        private static void MarkAllCompleted(FinishPayViewModel finish)
        {
            // The test expects this command with false to set every approved item to Completed.
            Run(finish.AllCheckedCommand, false);
            // Waits for both the all-completed flag and each item's status ID. The save and
            // complete paths read the item statuses.
            Assert.True(AppFixture.WaitFor(() => finish.IsAllCheckedCompleted && finish.MockApprovedItems.All(i => i.WorkStatusID == Guid.Parse(Completed))));
        }

        /// <summary>The page's long-text popup: the text typed, Done tapped.</summary>
        private static void TypeInPopup(Page page, string popupName, string text)
        {
            // Finds the popup by its XAML name and types into its Android editor. SendClicked then
            // raises Done as a tap would, so the popup's own handler copies the text.
            var popup = page.FindByName<LongTextEditor>(popupName);
            popup.FindByName<Editor>("UserTextEditorAndroid").Text = text;
            ((IButtonController)popup.FindByName<Button>("DoneBtn")).SendClicked();
        }

        /// <summary>
        /// Opens the pad with the given command, draws a three-point stroke and waits until the
        /// view model has turned it into SignatureText. It then accepts the signature and waits for
        /// the popup to close.
        /// </summary>
        private void Sign(FinishPayViewModel finish, ICommand open)
        {
            Run(open);
            Assert.True(finish.SignaturePopup);
            Find<SignaturePadView>(fixture.ShownPage, "FinishPayView_SignaturePad")
                .AddStroke(new[] { new Point(10, 10), new Point(40, 30), new Point(80, 12) });
            Assert.True(AppFixture.WaitFor(() => !string.IsNullOrEmpty(finish.SignatureText)));
            Run(finish.SignatureAcceptPopupCommand);
            Assert.True(AppFixture.WaitFor(() => !finish.SignaturePopup));
        }

        /// <summary>
        /// Offline sets network access to None. Going back online sets it to null rather than to a
        /// connected value, and the finally blocks call it that way to undo the offline state.
        /// </summary>
        private static void Offline(bool offline) =>
            Xamarin.Essentials.HeadlessDevice.NetworkAccess = offline ? Xamarin.Essentials.NetworkAccess.None : (Xamarin.Essentials.NetworkAccess?)null;

        // ------------------------------------------------------------------ approved items and totals

        [Fact]
        public void ApprovedItemsAndTotalsAreShownAndAllCanBeMarkedCompleted()
        {
            // WO-1003 is used only read-only here: it has one approved item totalling 89 and no
            // payments, so the balance due is also 89.
            var finish = OpenFinishPay("bob", "bob123", "WO-1003");

            Assert.StartsWith("WO-1003 - ", finish.TicketNumber);
            Assert.Equal(1, finish.ItemsCount);
            Assert.Equal(89.0, finish.TotalAmount);
            Assert.Equal(89m, finish.WorkOrderData.Payment.BalanceDue);
            // Save stays hidden until something on the page changes; marking the items completed
            // below is the change that shows it.
            Assert.False(finish.IsSaveVisible);

            Run(finish.AllCheckedCommand, false);

            Assert.True(AppFixture.WaitFor(() => finish.IsAllCheckedCompleted && finish.MockApprovedItems.All(i => i.WorkStatusName == AppResources.CompletedCheckBoxTitle && i.WorkStatusID == Guid.Parse(Completed))));
            Assert.True(finish.IsSaveVisible);
        }

        // ------------------------------------------------------------------ tax group

        [Fact]
        public void TaxGroupChosenInTheSelectorTaxesTheTotal()
        {
            // The first line's price book item is replaced before posting, so the tax applies to
            // this item. The order starts tax-exempt at 200.
            var finish = OpenNewFinishPay(200m, wo => wo["Items"][0]["PriceBookItemID"] = "f2000000-0000-4000-8000-000000000005");
            Assert.Equal(200.0, finish.TotalAmount);

            Run(finish.TaxLabelCommand);
            var tax = WaitForPage<TaxSelectorView, TaxSelectorViewModel>();
            Assert.Contains(tax.MockTicketTotalTaxSelector, g => g.IsSelected && g.ID == Guid.Parse(TaxExempt));
            Run(tax.SelectTaxItemCommand, tax.MockTicketTotalTaxSelector.Single(g => g.ID == Guid.Parse(SpringfieldTax)));
            Run(tax.SaveCommand);

            WaitForPage<FinishPayView, FinishPayViewModel>();
            Assert.Equal(Guid.Parse(SpringfieldTax), finish.WorkOrderData.Payment.TaxGroupID);
            // With SpringfieldTax the page computes 16.5 of tax on 200, so the total becomes
            // 216.5.
            Assert.Equal(16.5m, finish.WorkOrderData.Payment.TaxedAmount);
            Assert.Equal(216.5, finish.TotalAmount);
            Assert.True(finish.IsSaveVisible);
        }

        // ------------------------------------------------------------------ discount

        [Fact]
        public void DiscountChosenInTheSelectorLowersTheTotal()
        {
            var finish = OpenFinishPay("bob", "bob123", "WO-1003");

            var discounts = OpenDiscounts(finish);
            Run(discounts.SelectDiscountCommand, discounts.DiscountList.Single(d => d.Name == "Returning customer"));
            // The selector already shows the 25 discount before Save, and on Save the finish
            // page's 89 becomes 89 − 25 = 64.
            Assert.Equal(25.0, discounts.TotalDiscount);
            Run(discounts.SaveCommand);

            WaitForPage<FinishPayView, FinishPayViewModel>();
            Assert.Equal("Returning customer", finish.WorkOrderData.Discount.Name);
            Assert.Equal(25m, finish.WorkOrderData.Payment.TotalDiscount);
            Assert.Equal(64.0, finish.TotalAmount);
        }

        /// <summary>
        /// A custom discount of 100 on a total of 89 must raise the exceeds-amount alert and keep
        /// the selector open. The total must stay 89. Lowering the discount to 10 then saves and
        /// gives 79.
        /// </summary>
        [Fact]
        public void DiscountOverTheTotalIsRefusedUntilLowered()
        {
            var finish = OpenFinishPay("bob", "bob123", "WO-1003");
            var discounts = OpenDiscounts(finish);
            var custom = discounts.DiscountList.Single(d => d.Name == "Custom amount");
            Run(discounts.SelectDiscountCommand, custom);
            TypeDiscountAmount(discounts, custom, 100);
            // Cleared after the popup edit, so only an alert raised by Save can satisfy the check
            // below.
            ForgetLastAlert();

            Run(discounts.SaveCommand);

            Assert.True(AlertShown(string.Format(AppResources.ValueExceedAmount, AppResources.DiscountTitle)));
            Assert.IsType<DiscountSelectorView>(fixture.ShownPage);
            Assert.Equal(89.0, finish.TotalAmount);

            TypeDiscountAmount(discounts, custom, 10);
            Run(discounts.SaveCommand);

            WaitForPage<FinishPayView, FinishPayViewModel>();
            Assert.Equal(10m, finish.WorkOrderData.Payment.TotalDiscount);
            Assert.Equal(79.0, finish.TotalAmount);
        }

        /// <summary>
        /// Opening and cancelling the custom amount's edit popup must not replace the discount
        /// already selected. After Save the page still shows the 25 discount and a total of 64.
        /// </summary>
        [Fact]
        public void CancellingTheEditOfAnotherDiscountKeepsTheChosenOne()
        {
            var finish = OpenFinishPay("bob", "bob123", "WO-1003");
            var discounts = OpenDiscounts(finish);
            Run(discounts.SelectDiscountCommand, discounts.DiscountList.Single(d => d.Name == "Returning customer"));
            var custom = discounts.DiscountList.Single(d => d.Name == "Custom amount");
            Run(discounts.EditDiscountCommand, custom);
            Run(discounts.CancelPopupCommand, custom);

            Run(discounts.SaveCommand);

            WaitForPage<FinishPayView, FinishPayViewModel>();
            Assert.Equal("Returning customer", finish.WorkOrderData.Discount.Name);
            Assert.Equal(64.0, finish.TotalAmount);
        }

        /// <summary>
        /// On a zero total, a fixed discount is still accepted and recorded. NetTaxable stays at 0
        /// and does not go negative.
        /// </summary>
        [Fact]
        public void DollarDiscountOnAZeroTotalIsTaken()
        {
            var finish = OpenNewFinishPay(0m);
            var discounts = OpenDiscounts(finish);
            Run(discounts.SelectDiscountCommand, discounts.DiscountList.Single(d => d.Name == "Returning customer"));

            Run(discounts.SaveCommand);

            WaitForPage<FinishPayView, FinishPayViewModel>();
            Assert.True(AppFixture.WaitFor(() => finish.WorkOrderData.Discount?.Name == "Returning customer"));
            Assert.Equal(0m, finish.WorkOrderData.Payment.NetTaxable);
        }

        /// <summary>
        /// A −50 order, made from lines of 20 and −70. Without a discount, opening the selector is
        /// refused with an alert. When the order already carries a discount, the selector opens,
        /// but picking another one raises the negative-discount alert and leaves nothing selected.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NegativeTotalTakesNoNewDiscount(bool hasDiscount)
        {
            var finish = OpenNewFinishPay(-50m, wo =>
            {
                if (hasDiscount)
                    wo["Discount"] = new JObject { ["ID"] = Guid.NewGuid().ToString(), ["Name"] = "Senior discount", ["Amount"] = 10, ["TypeID"] = "d0000007-0000-4000-8000-000000000002", ["TicketID"] = wo["ID"] };
            });
            ForgetLastAlert();

            Run(finish.DiscountSelectionCommand);

            if (!hasDiscount)
            {
                Assert.True(AlertShown(AppResources.NotApplyDiscount));
                Assert.IsType<FinishPayView>(fixture.ShownPage);
                return;
            }
            var discounts = WaitForPage<DiscountSelectorView, DiscountSelectorViewModel>();
            Run(discounts.SelectDiscountCommand, discounts.DiscountList.Single(d => d.Name == "Returning customer"));
            Assert.True(AlertShown(AppResources.NegativeDiscount));
            Assert.DoesNotContain(discounts.DiscountList, d => d.IsSelected);
        }

        // ------------------------------------------------------------------ payments list

        [Fact]
        public void PaymentsListDeletesAPaymentAndEditsAComment()
        {
            // Two cash payments of 40 and 30 on a total of 100 give 70 paid. The list shows them
            // in entry order.
            var finish = OpenNewFinishPay(100m);
            Pay(finish, PaymentMethod.Cash, 40m);
            Pay(finish, PaymentMethod.Cash, 30m);
            Assert.Equal(70m, finish.WorkOrderData.Payment.TotalPaid);

            Run(finish.TotalPaidCommand);
            var paid = WaitForPage<TotalPaidView, TotalPaidViewModel>();
            Assert.Equal(new[] { 40m, 30m }, paid.ViewTotalPaids.Select(p => p.Amount));
            // The comment is edited on the first payment (40) and the second (30) is deleted.
            // After leaving, one payment remains, carrying the comment: 40 paid and 100 − 40 = 60
            // due.
            Run(paid.OnCommentEditCommand, paid.ViewTotalPaids[0]);
            Assert.True(paid.IsCommentPopup);
            TypeInPopup(fixture.ShownPage, "CommentDetailPopup", "Paid at the door");
            // Deleting takes two steps: DeletePopupCommand selects the payment and shows the
            // confirm popup, and DeleteCommand then removes PaymentToDelete.
            Run(paid.DeletePopupCommand, paid.ViewTotalPaids[1]);
            Assert.True(paid.ShowPayPopup);
            Run(paid.DeleteCommand, paid.PaymentToDelete);
            Assert.True(AppFixture.WaitFor(() => paid.ViewTotalPaids.Count == 1 && !paid.IsBusy));
            Run(paid.BackPressed);

            WaitForPage<FinishPayView, FinishPayViewModel>();
            Assert.Equal("Paid at the door", finish.WorkOrderData.Payment.PaidDetails.Single().Comment);
            Assert.Equal(40m, finish.WorkOrderData.Payment.TotalPaid);
            Assert.Equal(60m, finish.WorkOrderData.Payment.BalanceDue);
        }

        // ------------------------------------------------------------------ take a payment

        [Theory]
        [InlineData(PaymentMethod.Cash, "Cash")]
        [InlineData(PaymentMethod.Check, "Check")]
        [InlineData(PaymentMethod.Other, "Other")]
        public void PaymentIsTakenByCashCheckAndOther(PaymentMethod method, string typeName)
        {
            // Payer and check number are filled for every method. The check path needs both, and
            // the other methods still accept them; 30 of 89 leaves 59 due.
            var finish = OpenFinishPay("bob", "bob123", "WO-1003");

            Pay(finish, method, 30m, p => { p.PayerName = "Tom Alvarez"; p.CheckNumber = "1042"; });

            var detail = finish.WorkOrderData.Payment.PaidDetails.Single();
            Assert.Equal(typeName, detail.PaymentTypeName);
            Assert.Equal(30m, detail.Amount);
            Assert.Equal(30m, finish.WorkOrderData.Payment.TotalPaid);
            Assert.Equal(59m, finish.WorkOrderData.Payment.BalanceDue);
            Assert.True(finish.IsSaveVisible);
        }

        /// <summary>
        /// Rows are −5 (negative), 90 (more than the 89 due), and a check with a payer but no check
        /// number. Each alert is named as an AppResources property, so InlineData can carry it as a
        /// string.
        /// </summary>
        [Theory]
        [InlineData(PaymentMethod.Cash, -5, null, "NegativeAmount")]
        [InlineData(PaymentMethod.Cash, 90, null, "AmountExceedError")]
        [InlineData(PaymentMethod.Check, 20, "Tom Alvarez", "FillRequiredFieldAlert")]
        public void PaymentWithBadInputIsRefused(PaymentMethod method, int amount, string payer, string alert)
        {
            var finish = OpenFinishPay("bob", "bob123", "WO-1003");
            var payment = OpenPayment(finish);
            Run(payment.SelectPaymentCommand, Method(payment, method));
            payment.PaidDetail.Amount = amount;
            payment.PaidDetail.PayerName = payer;
            ForgetLastAlert();

            Run(payment.SubmitPaymentCommand);

            // The expected text is read from AppResources through reflection, using the property
            // named in the row.
            Assert.True(AlertShown((string)typeof(AppResources).GetProperty(alert).GetValue(null)));
            Assert.IsType<PaymentView>(fixture.ShownPage);
            Assert.Empty(finish.WorkOrderData.Payment.PaidDetails);
        }

        /// <summary>
        /// Only the first user's company offers card, so the tile exists for that user alone. With
        /// the network up, the card can be selected. Offline, selecting it raises the offline alert
        /// and card mode stays off. Where no tile exists, card mode stays off as well.
        /// </summary>
        [Theory]
        [InlineData("alice", "alice123", "WO-1001", false, true)]
        [InlineData("alice", "alice123", "WO-1001", true, false)]
        [InlineData("bob", "bob123", "WO-1003", false, false)]
        public void CardIsTakenOnlyOnlineAndWhereTheCompanyAllowsIt(string user, string password, string ticket, bool offline, bool selectable)
        {
            var payment = OpenPayment(OpenFinishPay(user, password, ticket));
            var card = Method(payment, PaymentMethod.Card);
            Assert.Equal(user == "alice", card != null);
            ForgetLastAlert();
            // The offline switch sits inside try so the finally always restores the network, even
            // when an assertion fails.
            try
            {
                Offline(offline);
                if (card != null)
                    Run(payment.SelectPaymentCommand, card);
                if (offline)
                    Assert.True(AlertShown(AppResources.OfflineErrorAlert));
            }
            finally { Offline(false); }

            Assert.Equal(selectable, payment.IsCardPayment);
        }

        /// <summary>Stands in for the platform's web view running IFrame.html: getToken() answers what the tokenizer posted.</summary>
        private static void CardFrameAnswers(PaymentViewModel payment, string token) =>
            ((IWebViewController)payment.WebView).EvaluateJavaScriptRequested += script =>
                System.Threading.Tasks.Task.FromResult(script.Contains("getToken()") ? token : null);

        /// <summary>
        /// Selects card, installs the fake frame answer, and fills a fixed payment of 60 with
        /// payer, CVV and postal code. It then sets the expiry pickers by index, without
        /// submitting.
        /// </summary>
        private PaymentViewModel CardPayment(FinishPayViewModel finish, string token, int monthIndex, int yearIndex)
        {
            var payment = OpenPayment(finish);
            Run(payment.SelectPaymentCommand, Method(payment, PaymentMethod.Card));
            CardFrameAnswers(payment, token);
            payment.PaidDetail.Amount = 60m;
            payment.PaidDetail.PayerName = "Tom Alvarez";
            payment.PaidDetail.CVV = "123";
            payment.PaidDetail.PostalCode = "62704";
            payment.SelectedMonthIndex = monthIndex;
            payment.SelectedYearIndex = yearIndex;
            return payment;
        }

        [Fact]
        public void CardPaymentIsChargedThroughTheBillingService()
        {
            var finish = OpenNewFinishPay(100m, user: "alice", password: "alice123");
            // Month index 11 and year index 1 are expected, in the assertion further down, to give
            // an expiry of 12/next year.
            var payment = CardPayment(finish, "4111111111111111", 11, 1);
            // The payment page builds its card frame as inline HTML that loads the configured
            // tokenizer URL and defines getToken, which CardFrameAnswers intercepts.
            var frame = ((HtmlWebViewSource)payment.WebView.Source).Html;
            Assert.Contains($"src=\"{Helpers.GlobalSetting.Instance.CardConnectURL}\"", frame);
            Assert.Contains("function getToken()", frame);

            Run(payment.SubmitPaymentCommand);

            WaitForPage<FinishPayView, FinishPayViewModel>();
            Assert.True(AppFixture.WaitFor(() => finish.WorkOrderData.Payment.PaidDetails.Count == 1));
            var detail = finish.WorkOrderData.Payment.PaidDetails.Single();
            Assert.Equal(60m, detail.Amount);
            // Only the last four digits of the token are kept, behind twelve asterisks. 60 of 100
            // leaves 40 due, and the server's payment store holds one charge of 60 for this order.
            Assert.Equal("************1111", detail.Account);
            Assert.Equal(40m, finish.WorkOrderData.Payment.BalanceDue);
            var charged = ((JArray)Call(HttpMethod.Get, "_store/payments")).Single(p => (string)p["WorkOrderID"] == finish.TicketID.ToString());
            Assert.Equal(60m, (decimal)charged["Amount"]);
            Assert.Equal($"12/{DateTime.Today.Year + 1}", detail.Expiery);

            Run(finish.BackPressed);
            WaitForPage<DashboardView, DashboardViewModel>();
            // After leaving, the stored copy of the payment keeps the amount but has no expiry and
            // no CVV.
            var stored = AppFixture.OnMain(() => DataManager.Instance.PaidDetailService.GetAllWithChildren(x => x.ID == detail.ID)).Single();
            Assert.Equal(60m, stored.Amount);
            Assert.Null(stored.Expiery);
            Assert.Null(stored.CVV);
        }

        /// <summary>
        /// An empty token must give the invalid-card alert. Indexes 0/0 for month and year must
        /// give the invalid-expiry alert. Either way the page stays open and no payment is
        /// recorded.
        /// </summary>
        [Theory]
        [InlineData("", 11, 1, "InvalidCreditCard")]
        [InlineData("4111111111111111", 0, 0, "InvalidExpiryDate")]
        public void CardWithBadDetailsIsRefused(string token, int monthIndex, int yearIndex, string alert)
        {
            var finish = OpenFinishPay("alice", "alice123", "WO-1001");
            var payment = CardPayment(finish, token, monthIndex, yearIndex);
            ForgetLastAlert();

            Run(payment.SubmitPaymentCommand);

            Assert.True(AlertShown((string)typeof(AppResources).GetProperty(alert).GetValue(null)));
            Assert.IsType<PaymentView>(fixture.ShownPage);
            Assert.Empty(finish.WorkOrderData.Payment.PaidDetails);
        }

        // ------------------------------------------------------------------ signatures

        [Fact]
        public void CustomerAndTechnicianSign()
        {
            var finish = OpenFinishPay("bob", "bob123", "WO-1003");

            Sign(finish, finish.CustomerSignaturePopUpCommand);
            Sign(finish, finish.TechnicianSignaturePopUpCommand);

            // After a signature is accepted, its button title becomes empty.
            Assert.Equal("", finish.CustomerSignBtnTitle);
            Assert.Equal("", finish.TechnicianSignBtnTitle);
            Assert.True(finish.CustSignature.Validate() && finish.TechSignature.Validate());
            // The first four bytes of the PNG file signature; each stored signature is base64 that
            // must decode to a PNG.
            var png = new byte[] { 137, 80, 78, 71 };
            Assert.Equal(png, Convert.FromBase64String(finish.WorkOrderData.Payment.CustomerSignImg).Take(4));
            Assert.Equal(png, Convert.FromBase64String(finish.WorkOrderData.Payment.TechnicianSignImg).Take(4));
            Assert.True(finish.IsSaveVisible);
        }

        [Fact]
        public void EmptySignaturePadIsRefused()
        {
            var finish = OpenFinishPay("bob", "bob123", "WO-1003");
            // The pad is opened but never drawn on, so accepting it finds no signature.
            Run(finish.CustomerSignaturePopUpCommand);
            ForgetLastAlert();

            Run(finish.SignatureAcceptPopupCommand);

            // The popup must stay open after this fixed message, and the button must keep its
            // prompt title.
            Assert.True(AlertShown("Customer signature cannot be empty."));
            Assert.True(finish.SignaturePopup);
            Assert.Equal(AppResources.MBSignatureClickTitle, finish.CustomerSignBtnTitle);
        }

        // ------------------------------------------------------------------ save

        [Fact]
        public void LeavingSavesPaymentCommentSignatureAndStatuses()
        {
            // Invoice comment, customer signature, completed statuses and one cash payment of 20
            // are set, all on a 120 order. Leaving the page must save each of them both on the
            // server and locally.
            var finish = OpenNewFinishPay(120m);
            var number = finish.WorkOrderData.TicketNumber;
            // The "invoice" argument picks which long text the popup edits; the title check below
            // confirms the invoice comment was chosen.
            Run(finish.EditCommand, "invoice");
            Assert.Equal(AppResources.InvoiceCommentTitle, finish.PopupTitle);
            TypeInPopup(fixture.ShownPage, "LongTextPopup", "Thermocouple replaced");
            Sign(finish, finish.CustomerSignaturePopUpCommand);
            MarkAllCompleted(finish);
            Pay(finish, PaymentMethod.Cash, 20m);

            // Leaving the page is what triggers the save; there is no separate save call.
            Run(finish.BackPressed);

            WaitForPage<DashboardView, DashboardViewModel>();
            var saved = ServerWorkOrder(number);
            Assert.Equal("Thermocouple replaced", (string)saved["Payment"]["InvoiceComment"]);
            Assert.False(string.IsNullOrEmpty((string)saved["Payment"]["CustomerSignImg"]));
            Assert.Equal(20m, saved["Payment"]["PaidDetails"].Sum(p => (decimal)p["Amount"]));
            Assert.Equal(Completed, (string)saved["Items"][0]["WorkStatusID"]);
            var local = AppFixture.OnMain(() => DataManager.Instance.WorkTicketService.GetWithChildren(finish.TicketID));
            Assert.Equal("Thermocouple replaced", local.Payment.InvoiceComment);
        }

        /// <summary>
        /// A change saved while offline is queued locally as a Save transaction for the Payment
        /// sub-entity, and the server copy keeps its empty comment. Once the network is back, the
        /// final wait expects the queued change to reach the server.
        /// </summary>
        [Fact]
        public void SaveOfflineIsQueuedAndSentWhenBackOnline()
        {
            var finish = OpenNewFinishPay(80m);
            var number = finish.WorkOrderData.TicketNumber;
            try
            {
                Offline(true);
                Run(finish.EditCommand, "invoice");
                TypeInPopup(fixture.ShownPage, "LongTextPopup", "Saved without signal");
                Run(finish.BackPressed);

                WaitForPage<DashboardView, DashboardViewModel>();
                var queued = AppFixture.OnMain(() => DataManager.Instance.OfflineTransactionService.Get());
                Assert.Contains(queued, t => t.WorkTicketID == finish.TicketID && t.TransactionType == "Save" && t.subEntity == WorkOrderSubEntity.Payment);
                Assert.Equal("", (string)ServerWorkOrder(number)["Payment"]["InvoiceComment"]);
            }
            finally { Offline(false); }

            // Runs after the finally has restored the network. The app is expected to send the
            // queued change by itself.
            Assert.True(AppFixture.WaitFor(() => (string)ServerWorkOrder(number)["Payment"]["InvoiceComment"] == "Saved without signal"));
        }

        /// <summary>
        /// Totals of −50 and 1,000,000 must each raise their own alert when the page saves on
        /// leaving. The server comment stays empty.
        /// </summary>
        [Theory]
        [InlineData(-50, "SaveNegativeAmount")]
        [InlineData(1000000, "TotalMaxAmount")]
        public void SaveOutsideTheTotalLimitsIsRefused(int price, string alert)
        {
            var finish = OpenNewFinishPay(price);
            var number = finish.WorkOrderData.TicketNumber;
            Run(finish.EditCommand, "invoice");
            TypeInPopup(fixture.ShownPage, "LongTextPopup", "Not to be saved");
            ForgetLastAlert();

            Run(finish.BackPressed);

            Assert.True(AlertShown((string)typeof(AppResources).GetProperty(alert).GetValue(null)));
            Assert.Equal("", (string)ServerWorkOrder(number)["Payment"]["InvoiceComment"]);
        }

        // ------------------------------------------------------------------ warranty terms

        [Fact]
        public void WarrantyTermsOfTheTicketAreShown()
        {
            // The warranty tracker is set on the order before posting; the page then reports that
            // warranty terms exist.
            var finish = OpenNewFinishPay(100m, wo => wo["Payment"]["WarrantyTrackerID"] = "e8000000-0000-4000-8000-000000000001");
            Assert.True(finish.IsWarrantyTermsExist);

            Run(finish.WarrantyCommand);

            var terms = WaitForPage<WarrantyTermsView, WarrantyTermsViewModel>();
            Assert.StartsWith("All repairs are guaranteed for 90 days", terms.Content.Html);
            Run(terms.DoneCommand);
            WaitForPage<FinishPayView, FinishPayViewModel>();
        }

        // ------------------------------------------------------------------ documents

        [Theory]
        [InlineData("DocumentInvoiceTitle")]
        [InlineData("DocumentWorkOrderTitle")]
        public void DocumentIsPreviewedFromTheServer(string title)
        {
            var finish = OpenFinishPay("bob", "bob123", "WO-1003");
            Run(finish.DocumentsCommand);
            var documents = WaitForPage<DocumentsView, DocumentsViewModel>();

            // The preview command takes the localized document title, read from AppResources by
            // the property named in the row.
            Run(documents.PreviewCommand, (string)typeof(AppResources).GetProperty(title).GetValue(null));

            var viewer = WaitForPage<PdfViewerView, PdfViewerViewModel>();
            Assert.Equal("WO-1003", viewer.NavTitle);
            var pdf = new System.IO.MemoryStream();
            viewer.ContentStream.CopyTo(pdf);
            // The viewer's stream must begin with "%PDF", the header of a PDF file.
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf.ToArray(), 0, 4));
        }

        // ------------------------------------------------------------------ email

        [Fact]
        public void InvoiceIsEmailedToTheCustomer()
        {
            // WO-1003 is read from, not changed; the only side effect is an entry in the server's
            // email store.
            var finish = OpenFinishPay("bob", "bob123", "WO-1003");
            Run(finish.EmailCommand);
            var email = WaitForPage<EmailView, EmailViewModel>();
            Assert.Equal("office@northwind-hvac.example", email.FromEmail.Value);
            Assert.Contains("Invoice WO-1003", email.Subject.Value);
            Assert.Single(email.Attachments);
            email.ToEmail.Value = "tom.alvarez@example.com";

            // On success the view model returns to the finish page and leaves the success alert as
            // the last alert.
            Run(email.SendEmailCommand);

            WaitForPage<FinishPayView, FinishPayViewModel>();
            Assert.Equal(AppResources.EmailSuccess, UserDialogs.LastAlert);
            // Last() assumes the newest email is appended at the end of the store.
            var sent = ((JArray)Call(HttpMethod.Get, "_store/emails")).Last();
            Assert.Equal("tom.alvarez@example.com", (string)sent["To"]);
            Assert.Contains("Invoice WO-1003", (string)sent["Subject"]);
        }

        /// <summary>
        /// Rows are an empty From, an incomplete From, and a To list with one bad address after a
        /// valid one. The alert is the AppResources format string with the field name filled in.
        /// </summary>
        [Theory]
        [InlineData("", "tom@example.com", "EmailRequiredValidation", "From")]
        [InlineData("office@", "tom@example.com", "EmailValidation", "From")]
        [InlineData("office@northwind-hvac.example", "tom@example.com; not-an-address", "EmailValidation", "To")]
        public void EmailWithBadAddressesIsNotSent(string from, string to, string message, string field)
        {
            var finish = OpenFinishPay("bob", "bob123", "WO-1003");
            Run(finish.EmailCommand);
            var email = WaitForPage<EmailView, EmailViewModel>();
            // Counted before sending; an unchanged count afterwards shows nothing reached the
            // server.
            var sentBefore = ((JArray)Call(HttpMethod.Get, "_store/emails")).Count;
            email.FromEmail.Value = from;
            email.ToEmail.Value = to;
            ForgetLastAlert();

            Run(email.SendEmailCommand);

            Assert.True(AlertShown(string.Format((string)typeof(AppResources).GetProperty(message).GetValue(null), field)));
            Assert.IsType<EmailView>(fixture.ShownPage);
            Assert.Equal(sentBefore, ((JArray)Call(HttpMethod.Get, "_store/emails")).Count);
        }

        // ------------------------------------------------------------------ complete

        internal static void WithMaterial(JObject wo) => wo["MaterialItems"] = new JArray(new JObject
        {
            ["ID"] = Guid.NewGuid().ToString(),
            ["ItemNo"] = "FLT-1625",
            ["Description"] = "Air filter 16x25x1",
            ["LocationMnemonic"] = "WH1",
            ["Location"] = "Main warehouse",
            ["LocationID"] = Warehouse,
            ["Required"] = 2,
            ["Issue"] = 2,
            ["IssuedQty"] = 0,
            ["LineCounter"] = 1,
            ["InitialRequired"] = 2,
            ["Returnable"] = true,
            ["ItemId"] = AirFilter,
            ["UOMID"] = "d0000014-0000-4000-8000-000000000001",
            ["LocationStockInfo"] = new JArray(),
            ["TicketID"] = wo["ID"],
        });

        /// <summary>
        /// Reads the local default inventory and returns the air filter quantity at the warehouse;
        /// Single fails unless exactly one such row exists.
        /// </summary>
        internal static decimal LocalStock() => AppFixture.OnMain(() => DataManager.Instance.InventoryService.Get(DBType.Default))
            .Single(i => i.ItemID == Guid.Parse(AirFilter) && i.InventoryLocationID == Guid.Parse(Warehouse)).Quantity;

        [Fact]
        public void CompletingSendsTheWorkOrderIssuesStockAndReturnsToTheDashboard()
        {
            // The order carries the material line, so completing it is expected to issue 2 filters
            // from local stock.
            var finish = OpenNewFinishPay(100m, WithMaterial);
            var number = finish.WorkOrderData.TicketNumber;
            var stock = LocalStock();
            MarkAllCompleted(finish);
            // Queued before the command, because completing asks for confirmation and takes this
            // answer.
            UserDialogs.QueueConfirmAnswer(true);

            Run(finish.CompleteWorkOrderCommand);

            var dashboard = WaitForPage<DashboardView, DashboardViewModel>();
            var completed = ServerWorkOrder(number);
            // The server status the tests expect after completion; before completion the same
            // orders hold the …001 status.
            Assert.Equal("d0000009-0000-4000-8000-000000000002", (string)completed["StatusID"]);
            Assert.Equal("completed", (string)completed["UserAppointments"][0]["Status"]);
            // The local copy is removed once the order is completed.
            Assert.Null(AppFixture.OnMain(() => DataManager.Instance.WorkTicketService.GetWithChildren(finish.TicketID)));
            // Issuing the 2 required filters lowers local stock by exactly 2.
            Assert.Equal(stock - 2, LocalStock());
            Assert.True(AppFixture.WaitFor(() => !dashboard.IsBusy));
            // MockTickets can be null after the reload, so an empty collection stands in for it.
            Assert.DoesNotContain(dashboard.MockTickets ?? new System.Collections.ObjectModel.ObservableCollection<Ticket>(), t => t.TicketNumber == number);
        }

        /// <summary>
        /// Rows: 100 with items left unmarked must fail the work-status check. −50 with items
        /// marked must fail the negative-amount check. Either way the page stays open and the
        /// server status does not change.
        /// </summary>
        [Theory]
        [InlineData(100, false, "WorkStatusAlert")]
        [InlineData(-50, true, "CompleteWONegativeAmount")]
        public void CompletingIsRefusedUntilTheChecksPass(int price, bool markCompleted, string alert)
        {
            var finish = OpenNewFinishPay(price);
            var number = finish.WorkOrderData.TicketNumber;
            if (markCompleted)
                MarkAllCompleted(finish);
            UserDialogs.QueueConfirmAnswer(true);
            ForgetLastAlert();

            Run(finish.CompleteWorkOrderCommand);

            Assert.True(AlertShown((string)typeof(AppResources).GetProperty(alert).GetValue(null)));
            Assert.IsType<FinishPayView>(fixture.ShownPage);
            Assert.Equal("d0000009-0000-4000-8000-000000000001", (string)ServerWorkOrder(number)["StatusID"]);
        }

        [Fact]
        public void CompletingOfflineIsQueuedAndSentWhenBackOnline()
        {
            // The line is made non-taxable, so the approved total that reaches the server after
            // the queued completion stays at 100.
            var finish = OpenNewFinishPay(100m, wo => wo["Items"][0]["IsTaxable"] = false);
            var number = finish.WorkOrderData.TicketNumber;
            MarkAllCompleted(finish);
            // Declared outside try so the dashboard can still be checked after the finally has
            // restored the network.
            DashboardViewModel dashboard;
            try
            {
                Offline(true);
                UserDialogs.QueueConfirmAnswer(true);
                Run(finish.CompleteWorkOrderCommand);

                dashboard = WaitForPage<DashboardView, DashboardViewModel>();
                var queued = AppFixture.OnMain(() => DataManager.Instance.OfflineTransactionService.Get());
                // Offline, completing still returns to the dashboard but only queues a Complete
                // transaction; the server status stays unchanged.
                Assert.Contains(queued, t => t.WorkTicketID == finish.TicketID && t.TransactionType == "Complete");
                Assert.Equal("d0000009-0000-4000-8000-000000000001", (string)ServerWorkOrder(number)["StatusID"]);
            }
            finally { Offline(false); }

            // After reconnecting, the queued completion is expected to be sent, and the order then
            // leaves the dashboard.
            Assert.True(AppFixture.WaitFor(() => (string)ServerWorkOrder(number)["StatusID"] == "d0000009-0000-4000-8000-000000000002"));
            Assert.Equal(100m, (decimal)ServerWorkOrder(number)["Payment"]["TotalApprovedPrice"]);
            Assert.True(AppFixture.WaitFor(() => dashboard.MockTickets?.Any(t => t.TicketNumber == number) != true));
        }
    }
}
