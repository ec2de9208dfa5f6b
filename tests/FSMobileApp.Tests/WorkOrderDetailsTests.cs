/*
 * Exercises the work-order details screen and the pages it opens, against a work order built for
 * each test at a customer site. Most tests follow one path: OpenNew signs in, creates the order
 * with the given lines and opens its details view model. The test then changes something, and
 * MBCustomerInformationCommand moves to the customer-info page, which is the step that sends the
 * save. After that, the server copy from ServerWorkOrder and the local data are checked. The
 * price-book helpers read the selector's rows, each of which holds either a category or an item.
 * ReleaseCreated runs after each test.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using EvleLio.Utils;
using FSMobileApp.Host;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels;
using FSMobileApp.Views;
using FSMobileApp.Views.Templates;
using Telerik.XamarinForms.DataControls;
using Xamarin.Forms;
using Xunit;
using static FSMobileApp.Tests.WorkOrderSteps;

namespace FSMobileApp.Tests
{
    /// <summary>
    /// Work-order details: items and issues found, saved on leaving the page (PUT workorder
    /// Action=Save SubEntity=Default, queued offline), lines added from the price book, edited and
    /// deleted. Each test works on a work order of bob's made for it.
    /// </summary>
    [Collection("app")]
    public class WorkOrderDetailsTests : IDisposable
    {
        private readonly AppFixture fixture;

        public WorkOrderDetailsTests(AppFixture fixture) => this.fixture = fixture;

        public void Dispose() => ReleaseCreated();

        /// <summary>
        /// params lets a test pass any number of lines, including 99 for the cart-limit case; every
        /// order is created at the same site.
        /// </summary>
        private WorkOrderDetailsViewModel OpenNew(params Newtonsoft.Json.Linq.JObject[] lines)
        {
            fixture.SignInAndSetUp("bob", "bob123");
            var number = NewWorkOrder(AlvarezSite, lines);
            return fixture.OpenDetails("bob", "bob123", number);
        }

        // ------------------------------------------------------------------ items and issues found

        [Fact]
        public void IssuesFoundAreEditedAndSavedWhenLeavingThePage()
        {
            var details = OpenNew(Line(Diagnostic, "Diagnostic fee", 89));
            Assert.Equal(1, details.ItemsCount);
            Assert.Equal("Diagnostic fee", details.WorkTicketItems.Single().Description);

            // EditCommand opens the long-text popup. Text typed there marks the page changed,
            // which IsSaveVisible reflects.
            details.EditCommand.Execute(null);
            TypeInPopup(fixture.ShownPage, "LongTextPopup", "Tank corroded; replace the water heater.");
            Assert.True(details.IsSaveVisible);

            // Leaving for customer info saves the order; both the server and the local work ticket
            // must then hold the new Issue.
            details.MBCustomerInformationCommand.Execute(null);
            fixture.WaitForPage<CustomerInfoView, CustomerInfoViewModel>();
            var number = details.WorkTicket.TicketNumber;
            Assert.Equal("Tank corroded; replace the water heater.", (string)ServerWorkOrder(number)["Issue"]);
            var local = AppFixture.OnMain(() => DataManager.Instance.WorkTicketService.GetWithChildren(details.TicketID));
            Assert.Equal("Tank corroded; replace the water heater.", local.Issue);
        }

        [Fact]
        public void OfflineTheSaveIsQueuedAndSentWhenBackOnline()
        {
            var details = OpenNew(Line(Diagnostic, "Diagnostic fee", 89));
            var number = details.WorkTicket.TicketNumber;
            try
            {
                // While offline, leaving queues a Save with the Default sub-entity. The server
                // keeps the issue the order was created with.
                Offline(true);
                details.EditCommand.Execute(null);
                TypeInPopup(fixture.ShownPage, "LongTextPopup", "Saved without a connection.");
                details.MBCustomerInformationCommand.Execute(null);
                fixture.WaitForPage<CustomerInfoView, CustomerInfoViewModel>();

                var queued = AppFixture.OnMain(() => DataManager.Instance.OfflineTransactionService.Get(1));
                Assert.Contains(queued, t => t.WorkTicketID == details.TicketID && t.TransactionType == "Save" && t.subEntity == WorkOrderSubEntity.Default);
                Assert.Equal("Water heater pilot goes out.", (string)ServerWorkOrder(number)["Issue"]);
            }
            finally
            {
                // Restored in the finally block so that a failure does not leave the shared app
                // offline.
                Offline(false);
            }
            // Two waits follow: one until the server holds the new text, and one until no
            // unprocessed queue entry remains for this ticket.
            Assert.True(AppFixture.WaitFor(() => (string)ServerWorkOrder(number)["Issue"] == "Saved without a connection."));
            Assert.True(AppFixture.WaitFor(() => !AppFixture.OnMain(() => DataManager.Instance.OfflineTransactionService.Get(1))
                .Any(t => t.WorkTicketID == details.TicketID && !t.IsProcessed)));
        }

        [Theory]
        [InlineData(-50, "SaveNegativeAmount", true)]
        [InlineData(1000000, "TotalMaxAmount", false)]
        public void ATotalOutOfRangeIsNotSaved(int price, string alert, bool leaves)
        {
            // A single line priced -50 or 1,000,000 puts the total out of range, and the save is
            // refused with the alert looked up by that resource key. With the negative total the
            // app still moves on to customer info; with the large total it stays. In both cases
            // the server's Issue is unchanged.
            var details = OpenNew(Line(LabourHour, "Technician labor", price));
            var number = details.WorkTicket.TicketNumber;
            details.EditCommand.Execute(null);
            TypeInPopup(fixture.ShownPage, "LongTextPopup", "Not to be saved.");
            ForgetLastAlert();

            details.MBCustomerInformationCommand.Execute(null);

            Assert.True(AlertShown(AppResources.ResourceManager.GetString(alert)));
            Assert.True(AppFixture.WaitFor(() => (fixture.ShownPage is CustomerInfoView) == leaves && !details.IsBusy));
            Assert.Equal("Water heater pilot goes out.", (string)ServerWorkOrder(number)["Issue"]);
        }

        // ------------------------------------------------------------------ add from the price book

        private PriceBookSubCategorySelectorViewModel OpenPriceBook(WorkOrderDetailsViewModel details)
        {
            // Returns the root selector only after its first rows have arrived and IsBusy has
            // cleared.
            details.PricebookSelectorCommand.Execute(null);
            var selector = fixture.WaitForPage<PriceBookSubCategorySelectorView, PriceBookSubCategorySelectorViewModel>();
            Assert.True(AppFixture.WaitFor(() => selector.ObservablePricebookItems.Any() && !selector.IsBusy));
            return selector;
        }

        /// <summary>
        /// Maps each row to its category name or, for an item row, its ItemNo, and drops rows with
        /// neither. The result lists what the page shows in order; for example, the root gives
        /// Cooling, Heating, Parts.
        /// </summary>
        private static string[] Shown(PriceBookSubCategorySelectorViewModel selector) =>
            selector.ObservablePricebookItems.OfType<SelectorTemplateClass>()
                .Select(x => x.Category?.Name ?? (x.Item as PriceBookLineItem)?.Item.ItemNo).Where(x => x != null).ToArray();

        /// <summary>
        /// Single() throws if the item number is missing from the rows or listed twice.
        /// </summary>
        private static PriceBookLineItem Item(PriceBookSubCategorySelectorViewModel selector, string itemNo) =>
            selector.ObservablePricebookItems.OfType<SelectorTemplateClass>().Select(x => x.Item).OfType<PriceBookLineItem>().Single(i => i.Item.ItemNo == itemNo);

        /// <summary>The category row tapped: the category's own selector page.</summary>
        private PriceBookSubCategorySelectorViewModel OpenCategory(PriceBookSubCategorySelectorViewModel selector, string name)
        {
            // The pushed page keeps the selector's type, so the change of BindingContext marks the
            // new page. Its NavTitle must then equal the tapped category's name.
            var row = selector.ObservablePricebookItems.OfType<SelectorTemplateClass>().Single(x => x.Category?.Name == name);
            Find<RadListView>(fixture.ShownPage, "PriceBookSubCategorySelectorView_Items").SimulateItemTap(row);
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage.BindingContext != selector));
            var category = fixture.WaitForPage<PriceBookSubCategorySelectorView, PriceBookSubCategorySelectorViewModel>();
            Assert.True(AppFixture.WaitFor(() => category.ObservablePricebookItems.Any() && !category.IsBusy));
            Assert.Equal(name, category.NavTitle);
            return category;
        }

        /// <summary>A quantity typed in the item's row, as its cell reports it.</summary>
        private static void TypeQuantity(PriceBookSubCategorySelectorViewModel selector, PriceBookLineItem item, int quantity)
        {
            // IsSelected follows quantity > 0, so typing 0 unselects the item.
            item.Item.QuantityValue = quantity;
            item.Item.IsSelected = quantity > 0;
            selector.OnTextChangedCommand.Execute(item);
        }

        [Fact]
        public void LinesPickedFromThePriceBookAreAddedAndSaved()
        {
            // The cart counts the existing line too. One diagnostic at 89 plus 2 condensers at
            // 3800 gives two cart lines and a total of 7689. Incrementing the condenser to 3
            // raises the total to 89 + 11400 = 11489.
            var details = OpenNew(Line(Diagnostic, "Diagnostic fee", 89));
            var number = details.WorkTicket.TicketNumber;
            var root = OpenPriceBook(details);
            Assert.Equal(new[] { "Cooling", "Heating", "Parts" }, Shown(root));

            var cooling = OpenCategory(root, "Cooling");
            Assert.Equal(new[] { "SVC-ACCHK", "SVC-COND-INST" }, Shown(cooling));
            TypeQuantity(cooling, Item(cooling, "SVC-COND-INST"), 2);
            Assert.True(AppFixture.WaitFor(() => cooling.CartItemCount == 2));
            Assert.Equal(89 + 2 * 3800m, cooling.CartTotalAmount);
            cooling.CartCommand.Execute(null);
            Assert.True(cooling.CartPopUp);
            cooling.CartItemIncrementCommand.Execute(cooling.CartItems.Single(l => l.ItemNumber == "SVC-COND-INST"));
            Assert.True(AppFixture.WaitFor(() => cooling.CartTotalAmount == 89 + 3 * 3800m));
            // The row's quantity follows the cart line a moment later, as the user taps Save.
            Program.MainThread.Pump(() => false, TimeSpan.FromMilliseconds(500));

            // Save returns to details with the condenser as line counter 2 and quantity 3. The
            // server stores Quantity 3 for it, and the local table holds both lines.
            cooling.SaveCommand.Execute(null);
            fixture.WaitForPage<WorkOrderDetailsView, WorkOrderDetailsViewModel>();
            Assert.Equal(2, details.ItemsCount);
            var added = details.WorkTicketItems.Last();
            Assert.Equal(("Install A/C condenser, 2.5 ton", 3m, 2), (added.Description, added.Quantity, added.LineCounter));

            details.MBCustomerInformationCommand.Execute(null);
            fixture.WaitForPage<CustomerInfoView, CustomerInfoViewModel>();
            var saved = ServerWorkOrder(number)["Items"].Single(i => (string)i["PriceBookItemID"] == "f2000000-0000-4000-8000-000000000009");
            Assert.Equal(3m, (decimal)saved["Quantity"]);
            var local = AppFixture.OnMain(() => DataManager.Instance.WorkTicketService.GetWorkTicketPriceBookItemByTicketID(details.TicketID));
            Assert.Equal(2, local.Count);
        }

        [Fact]
        public void SearchingThePriceBookShowsTheMatchingItems()
        {
            // FilterClick only shows "Coming Soon!". Focusing the search entry lists the items,
            // and completing a search for "filter" must narrow the rows to the air filter alone.
            var selector = OpenPriceBook(OpenNew(Line(Diagnostic, "Diagnostic fee", 89)));
            selector.FilterClickCommand.Execute(null);
            Assert.Equal("Coming Soon!", HeadlessDialogs.LastAlert);
            selector.EntryFocusedCommand.Execute(null);
            Assert.True(AppFixture.WaitFor(() => Shown(selector).Contains("LAB-HR") && !selector.IsBusy));

            selector.SearchText = "filter";
            selector.EditingCompletedCommand.Execute(selector.SearchText);

            Assert.True(AppFixture.WaitFor(() => !selector.IsBusy && Shown(selector).SequenceEqual(new[] { "FLT-1625" })));
        }

        [Theory]
        [InlineData("012345678905", true)]
        [InlineData("NO-SUCH-CODE", false)]
        public void AScannedBarcodeOpensItsItemAndGoesToTheCart(string code, bool known)
        {
            // QueueBarcode supplies the code that the scan reads. A known code opens that item's
            // material page, and Done adds it to the cart as a second line with quantity 1. An
            // unknown code raises ItemNotFoundError formatted with the code and leaves the
            // selector shown.
            var selector = OpenPriceBook(OpenNew(Line(Diagnostic, "Diagnostic fee", 89)));
            ForgetLastAlert();
            HeadlessDevices.QueueBarcode(code);
            selector.ScanClickCommand.Execute(null);

            if (!known)
            {
                Assert.True(AlertShown(string.Format(AppResources.ItemNotFoundError, code)));
                Assert.IsType<PriceBookSubCategorySelectorView>(fixture.ShownPage);
                return;
            }
            var item = fixture.WaitForPage<MaterialItemView, MaterialItemViewModel>();
            Assert.Equal("FLT-1625", item.WorkTicketItemDetail.ItemNumber);
            item.DoneCommand.Execute(null);
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage.BindingContext == selector && selector.CartItemCount == 2));
            Assert.Contains(selector.CartItems, l => l.ItemNumber == "FLT-1625" && l.Quantity == 1);
        }

        [Fact]
        public void NoLineIsAddedPastTheCartLimit()
        {
            // The order starts with 99 lines. Typing 1 for another item must raise MaxLimitAlert,
            // reset the typed quantity to 0 and leave the details list unchanged.
            var lines = Enumerable.Range(1, 99).Select(i => Line(LabourHour, "Technician labor", 95)).ToArray();
            var details = OpenNew(lines);
            Assert.Equal(99, details.ItemsCount);
            var cooling = OpenCategory(OpenPriceBook(details), "Cooling");
            ForgetLastAlert();

            var item = Item(cooling, "SVC-ACCHK");
            TypeQuantity(cooling, item, 1);

            Assert.True(AlertShown(AppResources.MaxLimitAlert));
            Assert.Equal(99, details.WorkTicketItems.Count);
            Assert.Equal(0m, item.Item.QuantityValue);
            Assert.DoesNotContain(details.WorkTicketItems, l => l.ItemNumber == "SVC-ACCHK");
        }

        // ------------------------------------------------------------------ edit a line

        [Theory]
        [InlineData(Diagnostic, "Diagnostic fee", typeof(LabourItemView))]
        [InlineData(TuneUp, "Furnace tune-up", typeof(ServiceItemView))]
        [InlineData(AirFilter, "Air filter 16x25x1", typeof(MaterialItemView))]
        public void ALineIsEditedOnItsPageAndSaved(string priceBookItemId, string description, Type page)
        {
            // The three price-book IDs open three different page types. The same dynamic calls run
            // on each, so every one of those view models must expose the members used below.
            fixture.SignInAndSetUp("bob", "bob123");
            var number = NewWorkOrder(ChenSite, new[] { Line(priceBookItemId, description, 50) });
            var details = fixture.OpenDetails("bob", "bob123", number);
            var line = details.WorkTicketItems.Single();

            details.ItemDetailCommand.Execute(line);
            // The item page counts as loaded once its type matches and IsBusy is false; after that
            // its view model is driven through dynamic.
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage.GetType() == page && !((ViewModels.Base.ViewModelBase)fixture.ShownPage.BindingContext).IsBusy));
            dynamic item = fixture.ShownPage.BindingContext;
            Assert.True(AppFixture.WaitFor(() => item.Equipments != null && item.WorkTicketItemDetail.ID == line.ID));
            var price = Tree(fixture.ShownPage).OfType<Entry>().First(e => e.AutomationId?.EndsWith("_PriceEntry") == true);
            // The price entry is found by its AutomationId suffix and must show 50 formatted as
            // currency in the current culture.
            Assert.True(AppFixture.WaitFor(() => price.Text == 50m.ToString("C")));
            item.OpenWorkStatusPopUpCommand.Execute(null);
            // Completed is chosen by matching its title in the status list; the line's status name
            // is then polled until it matches.
            foreach (var status in (System.Collections.Generic.IEnumerable<RadioStaticList>)item.WorkStatusList)
                if (status.Title == AppResources.CompletedCheckBoxTitle)
                    item.WorkStatusCheckboxCommand.Execute(status);
            Assert.True(AppFixture.WaitFor(() => item.WorkTicketItemDetail.WorkStatusName == AppResources.CompletedCheckBoxTitle));
            item.NoteEditCommand.Execute(null);
            TypeInPopup(fixture.ShownPage, "LongTextPopup", "Checked with the customer.");
            item.ShowEquipmentCommand.Execute(null);
            // Only the furnace is marked as linked, and every other equipment is set to false.
            foreach (var equipment in (System.Collections.Generic.IEnumerable<Equipment>)item.Equipments)
                equipment.IsPreviouslyLinked = equipment.ID == Guid.Parse(Furnace);
            item.DoneCommand.Execute(null);

            fixture.WaitForPage<WorkOrderDetailsView, WorkOrderDetailsViewModel>();
            // Done copies the status and note back to the line and makes Save visible. The server
            // then stores the note, the Completed status, price 50, and the furnace as the only
            // linked equipment.
            Assert.True(AppFixture.WaitFor(() => line.WorkStatusID == Guid.Parse(Completed)));
            Assert.Equal("Checked with the customer.", line.Note);
            Assert.True(details.IsSaveVisible);
            details.MBCustomerInformationCommand.Execute(null);
            fixture.WaitForPage<CustomerInfoView, CustomerInfoViewModel>();
            var saved = ServerWorkOrder(number)["Items"].Single();
            Assert.Equal(("Checked with the customer.", Completed, 50m), ((string)saved["Note"], (string)saved["WorkStatusID"], (decimal)saved["Price"]));
            Assert.Equal(new[] { Furnace }, saved["EquipmentPriceBookItemLites"].Select(e => (string)e["JobSiteEquipmentID"]));
        }

        // ------------------------------------------------------------------ agreement line, price override

        [Fact]
        public void AnAgreementLineOverridesThePricesOfTheLinesItCovers()
        {
            var details = OpenNew(Line(GoldPlan, "Gold comfort plan", 199), Line(AcCheck, "A/C performance check", 129));
            var number = details.WorkTicket.TicketNumber;
            // The plan line is found by ItemType 4 and the check by any other type, so each
            // Single() needs exactly one line of that kind.
            var plan = details.WorkTicketItems.Single(l => l.ItemType == 4);
            var check = details.WorkTicketItems.Single(l => l.ItemType != 4);
            Assert.False(details.IsPriceOverrideTextVisibility);

            details.ItemDetailCommand.Execute(plan);
            var agreement = fixture.WaitForPage<ServiceAgreementItemView, ServiceAgreementItemViewModel>();
            Assert.True(agreement.IsPriceOverrideEnabled);
            // The button text switching to the remove label confirms that the override is on.
            agreement.PriceOverrideCommand.Execute(null);
            Assert.True(AppFixture.WaitFor(() => agreement.IsPriceOverride));
            Assert.Equal(AppResources.SARemoveOverrideLabel, agreement.PriceOverrideBtnText);
            agreement.DoneCommand.Execute(null);

            fixture.WaitForPage<WorkOrderDetailsView, WorkOrderDetailsViewModel>();
            // Returning from the plan's page sets the check's ActualSellingPrice to 109.65 instead
            // of 129. The server then marks the plan IsUsedToOverridePrice and stores 109.65 as
            // the check's AgreementPrice.
            Assert.True(AppFixture.WaitFor(() => check.ActualSellingPrice == 109.65m));
            Assert.True(details.IsPriceOverride);
            Assert.True(details.IsPriceOverrideTextVisibility);
            details.MBCustomerInformationCommand.Execute(null);
            fixture.WaitForPage<CustomerInfoView, CustomerInfoViewModel>();
            var saved = ServerWorkOrder(number)["Items"];
            Assert.True((bool)saved.Single(i => (string)i["PriceBookItemID"] == GoldPlan)["IsUsedToOverridePrice"]);
            Assert.Equal(109.65m, (decimal)saved.Single(i => (string)i["PriceBookItemID"] == AcCheck)["AgreementPrice"]);
        }

        // ------------------------------------------------------------------ delete a line

        [Theory]
        [InlineData(Approved, 0, true, false)]
        [InlineData(Completed, 0, false, true)]
        [InlineData(Approved, 1, false, false)]
        public void ASwipedLineIsDeletedUnlessItsMaterialWasIssued(string workStatus, int issued, bool popup, bool warning)
        {
            // Three cases: an Approved line with nothing issued asks for confirmation in the
            // delete popup; a Completed line with nothing issued asks through a confirm dialog,
            // answered yes in advance; an Approved line with 1 issued refuses with the
            // cannot-delete popup.
            fixture.SignInAndSetUp("bob", "bob123");
            var line = Line(TuneUp, "Furnace tune-up", 149, workStatus: workStatus);
            var number = NewWorkOrder(AlvarezSite, new[] { Line(Diagnostic, "Diagnostic fee", 89), line }, new[] { AirFilterMaterial(1, issued: issued, parent: line) });
            var details = fixture.OpenDetails("bob", "bob123", number);
            var item = details.WorkTicketItems.Single(l => l.ID == Guid.Parse((string)line["ID"]));
            if (warning)
                UserDialogs.QueueConfirmAnswer(true);

            // The row is swiped on the list control itself, the gesture that starts deletion.
            Find<RadListView>(fixture.ShownPage, "WorkOrderDetailsView_ItemsList").SimulateItemSwipe(item, -1000);

            var deletePopup = Find<DeletePopupTemplate>(fixture.ShownPage, "WorkOrderDetailsView_DeletePopup");
            if (popup)
            {
                Assert.True(AppFixture.WaitFor(() => details.ShowItemPopup));
                Assert.Equal(string.Format(AppResources.ConfirmItemDelete, item.ItemNumber), deletePopup.Message);
                ((IButtonController)deletePopup.FindByName<Button>("deleteButton")).SendClicked();
            }
            // removed is true only when nothing was issued, and the wait checks that the line left
            // the list in exactly that case.
            var removed = issued == 0;
            Assert.True(AppFixture.WaitFor(() => details.WorkTicketItems.Contains(item) != removed && !details.IsBusy));
            if (!removed)
            {
                // On refusal, the popup stays open with the cannot-delete title and no delete
                // button.
                Assert.True(details.ShowItemPopup);
                Assert.Equal(AppResources.CannotDeleteTitle, deletePopup.Title);
                Assert.False(deletePopup.IsDeleteVisible);
                return;
            }
            // One line remains. The server keeps only the diagnostic line and no material items,
            // so the material parented to the deleted line is removed with it.
            Assert.Equal(1, details.ItemsCount);
            details.MBCustomerInformationCommand.Execute(null);
            fixture.WaitForPage<CustomerInfoView, CustomerInfoViewModel>();
            var saved = ServerWorkOrder(number);
            Assert.Equal(new[] { Diagnostic }, saved["Items"].Select(i => (string)i["PriceBookItemID"]));
            Assert.Empty(saved["MaterialItems"]);
        }

        [Fact]
        public void ACompletedLabourLineIsDeletedFromItsPageAfterTheWarning()
        {
            // The first line is the completed diagnostic. Deleting it from its labour page, with a
            // yes queued for the confirm dialog, must return to details with one line and Save
            // visible.
            var details = OpenNew(Line(Diagnostic, "Diagnostic fee", 89, workStatus: Completed), Line(LabourHour, "Technician labor", 95));
            var item = details.WorkTicketItems.First();
            details.ItemDetailCommand.Execute(item);
            var labour = fixture.WaitForPage<LabourItemView, LabourItemViewModel>();
            ForgetLastAlert();
            UserDialogs.QueueConfirmAnswer(true);

            labour.DeleteItemCommand.Execute(labour.WorkTicketItemDetail);

            fixture.WaitForPage<WorkOrderDetailsView, WorkOrderDetailsViewModel>();
            Assert.True(AppFixture.WaitFor(() => !details.WorkTicketItems.Any(l => l.ID == item.ID) && !details.IsBusy));
            Assert.Equal(1, details.ItemsCount);
            Assert.True(details.IsSaveVisible);
        }
    }
}
