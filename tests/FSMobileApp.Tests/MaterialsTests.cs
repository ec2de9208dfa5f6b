/*
 * Drives the materials-required screen end to end against a work order built fresh for each test,
 * then checks the server copy, read back through ServerWorkOrder, and the local database. OpenNew
 * signs in, creates an order with one tune-up line and one material line under it, opens the
 * materials page and waits for its single line. Leave presses Back and waits for the dashboard,
 * which is the step that sends the page's changes, so every server assertion comes after it. The
 * "app" collection shares one AppFixture, so these tests run one at a time against the same app,
 * and xUnit calls Dispose, which runs ReleaseCreated, after each test.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using EvleLio.Utils;
using FSMobileApp.Models.Material;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels;
using FSMobileApp.Views;
using FSMobileApp.Views.Templates;
using Newtonsoft.Json.Linq;
using Telerik.XamarinForms.DataControls;
using Xunit;
using static FSMobileApp.Tests.WorkOrderSteps;

namespace FSMobileApp.Tests
{
    /// <summary>
    /// Materials required: issued quantities saved on leaving the page (PUT workorder
    /// Action=Save SubEntity=Parts, queued offline), materials added from the catalog, a line's
    /// detail page. Each test works on a work order of bob's made for it: a furnace tune-up with
    /// air filters taken from the warehouse.
    /// </summary>
    [Collection("app")]
    public class MaterialsTests : IDisposable
    {
        /// <summary>
        /// Location ID the saved material is expected to carry when its stock is taken from the
        /// location listed as "Truck 2". The test compares it as a string with the server's
        /// LocationID and, parsed as a Guid, with the local line.
        /// </summary>
        private const string Truck2 = "b0000000-0000-4000-8000-000000000002";

        private readonly AppFixture fixture;

        public MaterialsTests(AppFixture fixture) => this.fixture = fixture;

        public void Dispose() => ReleaseCreated();

        /// <summary>
        /// The default item builds the air-filter material. Any other value builds the igniter line
        /// instead, so "FLT-1625" and "IGN-HSI" are the only values that give the item the callers
        /// expect. Both materials are parented to the tune-up line.
        /// </summary>
        private MaterialsRequiredViewModel OpenNew(decimal required, decimal issued = 0, string item = "FLT-1625")
        {
            fixture.SignInAndSetUp("bob", "bob123");
            var tuneUp = Line(TuneUp, "Furnace tune-up", 149);
            var material = item == "FLT-1625" ? AirFilterMaterial(required, issued: issued, parent: tuneUp)
                : Material("f6000000-0000-4000-8000-000000000002", "IGN-HSI", "Hot surface igniter", required, issued: issued, parent: tuneUp);
            var number = NewWorkOrder(AlvarezSite, new[] { tuneUp }, new[] { material });
            var materials = fixture.OpenMaterials("bob", "bob123", number);
            // MaterialRequiredList loads asynchronously and can be null at first, hence the
            // null-conditional. The assertion fails if the list never reaches exactly one line.
            Assert.True(AppFixture.WaitFor(() => materials.MaterialRequiredList?.Count == 1));
            return materials;
        }

        /// <summary>Back: the page saves, then the dashboard shows.</summary>
        private void Leave(MaterialsRequiredViewModel materials)
        {
            // Callers read the server as soon as this returns, so the wait for the dashboard is
            // what places those reads after the page's save.
            materials.BackPressed.Execute(null);
            fixture.WaitForPage<DashboardView, DashboardViewModel>();
        }

        /// <summary>
        /// Single() throws unless the server order has exactly one material item, so this helper
        /// only suits orders that still hold their one line.
        /// </summary>
        private static JToken ServerMaterial(MaterialsRequiredViewModel materials) =>
            ServerWorkOrder(materials.WorkOrderData.TicketNumber)["MaterialItems"].Single();

        // ------------------------------------------------------------------ issued quantities

        [Theory]
        [InlineData(false, 3)]
        [InlineData(true, 1)]
        public void IssuedQuantitiesAreSavedWithTheParts(bool checkAll, int issue)
        {
            // Required is 3. Swapping copies the required quantity into Issue (3), while the
            // check-all command is expected to leave Issue at 1; each InlineData pairs one path
            // with the Issue it must produce.
            var materials = OpenNew(required: 3);
            var line = materials.MaterialRequiredList.Single();
            // A new line starts with nothing issued.
            Assert.Equal(("FLT-1625", 3m, 0m), (line.ItemNo, line.Required, line.Issue));

            if (checkAll)
                materials.CheckedSelectionCommand.Execute(false);
            else
                materials.SwapIssuedQtyInIssueCommand.Execute(line);
            Assert.Equal(issue, line.Issue);
            Leave(materials);

            // The issued value is checked in three places: the server copy, the local material
            // table, and a fresh open of the page, which must load the saved value back.
            Assert.Equal(issue, (decimal)ServerMaterial(materials)["Issue"]);
            // Every DataManager read in these tests goes through AppFixture.OnMain, as this one
            // does.
            var local = AppFixture.OnMain(() => DataManager.Instance.TicketMaterialItemService.GetAllWithChildren(x => x.TicketID == materials.TicketID, 1));
            Assert.Equal(issue, local.Single().Issue);
            var again = fixture.OpenMaterials("bob", "bob123", materials.WorkOrderData.TicketNumber);
            Assert.Equal(issue, again.MaterialRequiredList?.SingleOrDefault()?.Issue);
            Leave(again);
        }

        [Fact]
        public void OfflineThePartsAreQueuedAndSentWhenBackOnline()
        {
            // Required is 2, so the swap issues 2, which is the value the server must show once
            // the queued save is sent.
            var materials = OpenNew(required: 2);
            try
            {
                // Offline(false) sits in the finally block so that a failed assertion does not
                // leave the shared app offline for the next test in the collection.
                Offline(true);
                materials.SwapIssuedQtyInIssueCommand.Execute(materials.MaterialRequiredList.Single());
                Leave(materials);
                // While offline, the queue must hold a Save for this ticket with the Parts
                // sub-entity, and the server must still show 0 issued.
                var queued = AppFixture.OnMain(() => DataManager.Instance.OfflineTransactionService.Get(1));
                Assert.Contains(queued, t => t.WorkTicketID == materials.TicketID && t.TransactionType == "Save" && t.subEntity == WorkOrderSubEntity.Parts);
                Assert.Equal(0m, (decimal)ServerMaterial(materials)["Issue"]);
            }
            finally
            {
                Offline(false);
            }
            // Once back online, WaitFor polls until the queued save reaches the server, and it
            // fails the test if Issue never becomes 2.
            Assert.True(AppFixture.WaitFor(() => (decimal)ServerMaterial(materials)["Issue"] == 2m));
        }

        // ------------------------------------------------------------------ add from the catalog

        [Fact]
        public void MaterialsPickedFromTheCatalogAreAddedAndSaved()
        {
            // Flow: MaterialItemsCommand opens the root category selector. Tapping the Parts row
            // pushes a second selector page with the same view and view model types. Save on that
            // page returns to the root, and Back on the root returns to the materials page.
            var materials = OpenNew(required: 1);
            materials.MaterialItemsCommand.Execute(null);
            var root = fixture.WaitForPage<SubCategorySelectorView, SubCategorySelectorViewModel>();
            // The list fills asynchronously, so the wait also requires IsBusy to be false before
            // the rows are read.
            Assert.True(AppFixture.WaitFor(() => root.ObservableMaterialItems.Any() && !root.IsBusy));
            var parts = root.ObservableMaterialItems.OfType<SelectorTemplateClass>().Single(x => x.Category?.Name == "Parts");
            // The Parts row is tapped through the list control, the way a user would select it.
            Find<RadListView>(fixture.ShownPage, "SubCategorySelectorView_Items").SimulateItemTap(parts);
            // The pushed page has the same view type as the root, so the BindingContext moving
            // away from root is what shows that navigation happened.
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage.BindingContext != root));
            var category = fixture.WaitForPage<SubCategorySelectorView, SubCategorySelectorViewModel>();
            // The wait is for at least one row that carries an Item, because a row can hold a
            // category instead.
            Assert.True(AppFixture.WaitFor(() => category.ObservableMaterialItems.OfType<SelectorTemplateClass>().Any(x => x.Item != null) && !category.IsBusy));

            var igniter = category.ObservableMaterialItems.OfType<SelectorTemplateClass>().Select(x => x.Item).OfType<MaterialItem>().Single(i => i.ItemNumber == "IGN-HSI");
            // Quantity and IsSelected are set as the cell would set them. OnTextChangedCommand
            // then reports the change, which must make Save visible.
            igniter.Quantity = 2;
            igniter.IsSelected = true;
            category.OnTextChangedCommand.Execute(igniter);
            Assert.True(category.ShowSave);
            category.SaveCommand.Execute(null);
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage.BindingContext == root));
            root.BackPressedCommand.Execute(null);

            fixture.WaitForPage<MaterialsRequiredView, MaterialsRequiredViewModel>();
            // Expect two lines: the original filter, plus the igniter added with Required 2 and
            // the warehouse as its location. After Leave, the server lists both item numbers in
            // that order.
            Assert.Equal(2, materials.MatItemsCount);
            var added = materials.MaterialRequiredList.Last();
            Assert.Equal(("IGN-HSI", 2m, Guid.Parse(Warehouse)), (added.ItemNo, added.Required, added.LocationID));
            Leave(materials);
            var saved = ServerWorkOrder(materials.WorkOrderData.TicketNumber)["MaterialItems"];
            Assert.Equal(new[] { "FLT-1625", "IGN-HSI" }, saved.Select(m => (string)m["ItemNo"]));
        }

        // ------------------------------------------------------------------ line detail

        private MaterialRequiredItemViewModel OpenLine(MaterialsRequiredViewModel materials)
        {
            // Uses Single(), so this helper only suits pages that show exactly one line.
            materials.ItemDetailCommand.Execute(materials.MaterialRequiredList.Single());
            return fixture.WaitForPage<MaterialRequiredItemView, MaterialRequiredItemViewModel>();
        }

        [Theory]
        [InlineData("FLT-1625", 6d, Truck2)]
        [InlineData("IGN-HSI", 1d, Warehouse)]
        public void TheLineIsTakenFromAnotherLocationOnlyWhereBinsAreAssigned(string item, double stock, string expected)
        {
            // Both items list "Truck 2" as another location with stock, 6 filters or 1 igniter.
            // Only the filter case ends on Truck2; for the igniter the app raises
            // NotAssignedBinFromService and the line stays at the warehouse.
            var materials = OpenNew(required: 1, item: item);
            var line = OpenLine(materials);
            var truck = line.WorkTicketMaterialsRequired.OtherLocationStockInfo.Single();
            Assert.Equal(("Truck 2", stock), (truck.Name, truck.QOH));
            ForgetLastAlert();

            // Choosing a location takes three steps: open the synced-locations popup, pick the
            // truck row, then apply.
            line.SyncedLocationTapped.Execute(null);
            Assert.True(line.OpenSyncedLocationsPopup);
            line.SelectedLocationCommand.Execute(truck);
            line.ApplySyncedLocationCommand.Execute(null);

            if (expected == Warehouse)
                Assert.True(AlertShown(string.Format(AppResources.NotAssignedBinFromService, "Truck 2", item)));
            // LocationID changes asynchronously, so it is polled. Done then returns to the list,
            // and after Leave the server's LocationID must equal the same constant.
            Assert.True(AppFixture.WaitFor(() => line.WorkTicketMaterialsRequired.LocationID == Guid.Parse(expected)));
            line.DoneCommand.Execute(null);
            fixture.WaitForPage<MaterialsRequiredView, MaterialsRequiredViewModel>();
            Leave(materials);
            Assert.Equal(expected, (string)ServerMaterial(materials)["LocationID"]);
        }

        [Fact]
        public void TheLineIsLinkedToAnotherParentLine()
        {
            // The order has two parent lines, and the material starts under the tune-up. After it
            // is relinked to the A/C check, the line must show the check's description and counter
            // "02". The server must then store the check's ID as ParentPriceBookItemID.
            fixture.SignInAndSetUp("bob", "bob123");
            var tuneUp = Line(TuneUp, "Furnace tune-up", 149);
            var check = Line(AcCheck, "A/C performance check", 129);
            var number = NewWorkOrder(AlvarezSite, new[] { tuneUp, check }, new[] { AirFilterMaterial(1, parent: tuneUp) });
            var materials = fixture.OpenMaterials("bob", "bob123", number);
            Assert.True(AppFixture.WaitFor(() => materials.MaterialRequiredList?.Count == 1));
            var line = OpenLine(materials);

            line.LinkToParentLineCommand.Execute(line.WorkTicketMaterialsRequired);
            Assert.True(line.LinkOpenPopUp);
            line.RadPopUpItemSelectionCommand.Execute(line.WorkTicketItems.Single(i => i.Description == "A/C performance check"));
            line.ApplyLinkToParentLineCommand.Execute(null);
            Assert.Equal(("A/C performance check", "02"), (line.WorkTicketMaterialsRequired.ParentDescription, line.WorkTicketMaterialsRequired.ParentLineCounter));
            line.DoneCommand.Execute(null);

            fixture.WaitForPage<MaterialsRequiredView, MaterialsRequiredViewModel>();
            Leave(materials);
            var saved = ServerMaterial(materials);
            Assert.Equal(((string)check["ID"], "A/C performance check"), ((string)saved["ParentPriceBookItemID"], (string)saved["ParentDescription"]));
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        public void TheLineIsDeletedUnlessSomeWasIssued(int issued, bool deleted)
        {
            // With nothing issued, the delete popup offers deletion. With 1 issued, the same popup
            // shows its cannot-delete form, and the test stops there without deleting anything.
            var materials = OpenNew(required: 2, issued: issued);
            var line = OpenLine(materials);

            line.DeleteItemCommand.Execute(line.WorkTicketMaterialsRequired);

            Assert.True(line.ShowMatItemPopup);
            Assert.Equal(!deleted, line.ShowNotDeletePopup);
            if (!deleted)
            {
                Assert.Equal(AppResources.CannotDeleteTitle, line.DeleteTitle);
                return;
            }
            // DeleteCommand returns to the list, which is polled until it is empty and not busy.
            // After Leave, the server holds no material items.
            line.DeleteCommand.Execute(line.WorkTicketMaterialsRequired);
            fixture.WaitForPage<MaterialsRequiredView, MaterialsRequiredViewModel>();
            Assert.True(AppFixture.WaitFor(() => materials.MaterialRequiredList.Count == 0 && !materials.IsBusy));
            Leave(materials);
            Assert.Empty(ServerWorkOrder(materials.WorkOrderData.TicketNumber)["MaterialItems"]);
        }
    }
}
