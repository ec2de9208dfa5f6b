/*
 * Exercises the job site's equipment pages: the list, the add/edit/duplicate page with its
 * warranties, and linking history. Helpers open the list from a ticket in edit mode. They reach
 * list rows through the ListView's templated cells and pick warranties by setting the page list's
 * SelectedItem, as taps would. Equipment that tests edit or duplicate is created through the API
 * and then synced by the dashboard before the page opens. Model numbers get a random six-character
 * suffix so records from earlier runs of the shared server never match.
 */
using System;
using System.Linq;
using System.Net.Http;
using EvleLio.Utils;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels;
using FSMobileApp.Views.Templates.Cells;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace FSMobileApp.Tests
{
    /// <summary>Equipment at the job site: list, add / edit / duplicate with warranties, linking history.</summary>
    [Collection("app")]
    public class EquipmentTests
    {
        /// <summary>
        /// Shared fixture of the "app" collection; the app's shown page and signed-in user persist
        /// between tests.
        /// </summary>
        private readonly AppFixture fixture;

        public EquipmentTests(AppFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Signs in, opens the ticket in edit mode and follows the equipment link, returning the
        /// list's view model. TheJobSitesEquipmentIsListed expects the list to be editable after
        /// this.
        /// </summary>
        private EquipmentsViewModel OpenEquipments(string user, string password, string number)
        {
            var dashboard = DashboardSteps.Dashboard(fixture, user, password);
            var info = DashboardSteps.Open(fixture, dashboard, t => t.TicketNumber == number, edit: true);
            info.EquipmentCommand.Execute(null);
            return DashboardSteps.Shown<EquipmentsViewModel>(fixture);
        }

        /// <summary>The list row of the equipment, as the page's list builds it, with its row actions opened.</summary>
        private EquipmentCell Row(EquipmentsViewModel equipments, Func<Equipment, bool> which)
        {
            // The realized cell at the same index as the matching item in Equipments. This relies
            // on the ListView keeping Equipments' order; First throws if nothing matches.
            var list = (ListView)fixture.ShownPage.FindByName("estimateListView");
            var cell = (EquipmentCell)((ViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[equipments.Equipments.IndexOf(equipments.Equipments.First(which))]).View;
            // Opens the row-action popup the way a tap on the row would, passing the cell's own
            // binding context.
            cell.OpenPopUpCommand.Execute(cell.BindingContext);
            return cell;
        }

        /// <summary>
        /// Chooses the row action by its title and waits for the add page to load warranties. The
        /// wait needs equipment with at least one warranty, as NewWaterHeater creates.
        /// </summary>
        private AddEquipmentViewModel RowAction(EquipmentsViewModel equipments, Func<Equipment, bool> which, string action)
        {
            var cell = Row(equipments, which);
            cell.SelectedActionCommand.Execute(cell.RowActionsRadioList.First(r => r.Title == action));
            var add = DashboardSteps.Shown<AddEquipmentViewModel>(fixture);
            Assert.True(AppFixture.WaitFor(() => add.SelectedWarranties?.Count > 0));
            return add;
        }

        /// <summary>
        /// Selection is made on the page's ListView so its selection handling runs; the tests then
        /// expect SelectedWarranties to change.
        /// </summary>
        private void PickWarranty(AddEquipmentViewModel add, string name) =>
            ((ListView)fixture.ShownPage.FindByName("ItemsListview")).SelectedItem = add.WarrantyCategories.First(w => w.Name == name);

        /// <summary>A water heater of bob's own at the Alvarez residence with a ten-year parts warranty.</summary>
        private static string NewWaterHeater(string model) => (string)DashboardSteps.Api(HttpMethod.Post, "jobsiteequipment", new JObject
        {
            ["JobSiteID"] = DashboardSteps.AlvarezSite, ["ManufacturerID"] = "eb000000-0000-4000-8000-000000000003", ["CategoryID"] = "ea000000-0000-4000-8000-000000000003",
            ["ModelNumber"] = model, ["SerialNumber"] = "S-1", ["ApproximateYear"] = 2012, ["IsActive"] = true, ["InstallDate"] = "2012-05-01T00:00:00",
            ["InstalledByID"] = "d0000015-0000-4000-8000-000000000001",
            ["EquipmentWarranties"] = new JArray(new JObject { ["InstallDate"] = "2012-05-01T00:00:00", ["WarrantyTypeID"] = "e7000000-0000-4000-8000-000000000001", ["ExpirationDate"] = "2022-04-30T00:00:00" })
        })["ID"];

        /// <summary>The dashboard's sync brings the new equipment (with the job site) into the local tables.</summary>
        private void Synced(string id)
        {
            ((DashboardViewModel)fixture.ShownPage.BindingContext).SyncDataCommand.Execute(true);
            // Polls the local equipment table, on the main thread, until the new id appears.
            // Synced reads the shown page as the dashboard, so callers must be on the dashboard.
            Assert.True(AppFixture.WaitFor(() => AppFixture.OnMain(() => DataManager.Instance.EquipmentService.Get(Guid.Parse(id))) != null));
        }

        [Fact]
        public void TheJobSitesEquipmentIsListed()
        {
            var equipments = OpenEquipments("alice", "alice123", "WO-1001");

            // The furnace is expected exactly once, already linked, with one warranty; the other
            // model must be unlinked.
            var furnace = Assert.Single(equipments.Equipments, e => e.ModelNumber == "59SC5A080S17");
            Assert.Equal("Carrier", furnace.ManufacturerName);
            Assert.Equal("Furnace", furnace.EquipmentCategoryType);
            Assert.True(furnace.IsPreviouslyLinked);
            Assert.Single(furnace.EquipmentWarranties);
            Assert.Contains(equipments.Equipments, e => e.ModelNumber == "4TTR4030L1000A" && !e.IsPreviouslyLinked);
            Assert.True(equipments.Editable);
        }

        [Fact]
        public void NewEquipmentIsSavedWithItsWarranty()
        {
            // WO-1003 is used because its job site is the one DashboardSteps.AlvarezSite names,
            // which the stored record is checked against.
            var equipments = OpenEquipments("bob", "bob123", "WO-1003");
            equipments.AddEquipment.Execute(null);
            var add = DashboardSteps.Shown<AddEquipmentViewModel>(fixture);
            add.SelectedManufacturer = add.Manufacturers.First(m => m.Name == "Carrier");
            add.SelectedType = add.CategoryTypes.First(t => t.Name == "Water heater");
            // Random suffix keeps this model number unique in the shared server's store.
            add.Equipment.ModelNumber = "NEW-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            add.Equipment.SerialNumber = "N-1";
            add.Equipment.ApproximateYear = "2019";
            PickWarranty(add, "Labor, 1 year");
            var warranty = Assert.Single(add.SelectedWarranties);
            // A one-year warranty ends the day before the anniversary: installed on the 10th of a
            // month, it expires on the 9th of that month a year later.
            Assert.Equal(warranty.InstallDate.AddYears(1).AddDays(-1), warranty.ExpirationDate);

            add.DoneCommand.Execute(null);

            equipments = DashboardSteps.Shown<EquipmentsViewModel>(fixture);
            // Waits for the saved item to reappear in the list with exactly one warranty.
            Assert.True(AppFixture.WaitFor(() => equipments.Equipments?.Any(e => e.ModelNumber == add.Equipment.ModelNumber && e.EquipmentWarranties?.Count == 1) == true));
            var stored = DashboardSteps.Stored("equipment", "ModelNumber", add.Equipment.ModelNumber);
            Assert.Equal(DashboardSteps.AlvarezSite, (string)stored["JobSiteID"]);
            // The stored warranty keeps the type id the test expects for "Labor, 1 year". Its own
            // ID must differ, so the row is not keyed by its type.
            Assert.Equal("e7000000-0000-4000-8000-000000000002", (string)stored["EquipmentWarranties"][0]["WarrantyTypeID"]);
            Assert.NotEqual("e7000000-0000-4000-8000-000000000002", (string)stored["EquipmentWarranties"][0]["ID"]);
        }

        /// <summary>
        /// An empty model number fails the required-field check. A year of 1850 fails the year
        /// range. Alerts are matched by resource key.
        /// </summary>
        [Theory]
        [InlineData("", "2019", "FillRequiredFieldAlert")]
        [InlineData("MODEL", "1850", "IncorrectYearRange")]
        public void EquipmentIsNotSavedWithoutRequiredFieldsOrWithAWrongYear(string model, string year, string alert)
        {
            var equipments = OpenEquipments("bob", "bob123", "WO-1003");
            equipments.AddEquipment.Execute(null);
            var add = DashboardSteps.Shown<AddEquipmentViewModel>(fixture);
            add.SelectedManufacturer = add.Manufacturers.First();
            add.SelectedType = add.CategoryTypes.First();
            add.Equipment.ModelNumber = model;
            add.Equipment.ApproximateYear = year;

            Assert.True(DashboardSteps.Alerts(() => add.DoneCommand.Execute(null), AppResources.ResourceManager.GetString(alert)));

            // After the alert, busy is cleared and the add page stays shown.
            Assert.False(add.IsBusy);
            Assert.IsType<Views.AddEquipmentView>(fixture.ShownPage);
        }

        [Fact]
        public void AWarrantyTypeIsAddedOnlyOnce()
        {
            var equipments = OpenEquipments("bob", "bob123", "WO-1003");
            equipments.AddEquipment.Execute(null);
            var add = DashboardSteps.Shown<AddEquipmentViewModel>(fixture);
            PickWarranty(add, "Labor, 1 year");
            Assert.True(AppFixture.WaitFor(() => add.SelectedWarranties.Count == 1));

            // Picking the same warranty type again must alert with its name filled into the
            // message.
            Assert.True(DashboardSteps.Alerts(() => PickWarranty(add, "Labor, 1 year"), string.Format(AppResources.DuplicateWarrantyAlert, "Labor, 1 year")));

            Assert.Single(add.SelectedWarranties);
        }

        [Fact]
        public void EditedEquipmentIsSaved()
        {
            // Reaches the dashboard first, because Synced runs the dashboard's sync from the shown
            // page.
            DashboardSteps.Dashboard(fixture, "bob", "bob123");
            var id = NewWaterHeater("EDIT-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Synced(id);
            var equipments = OpenEquipments("bob", "bob123", "WO-1003");
            var add = RowAction(equipments, e => e.ID.ToString() == id, AppResources.EditOption);
            // Edit mode allows editing and preselects the category of the existing equipment.
            Assert.True(add.EquipmentEditable);
            Assert.Equal("Water heater", add.SelectedType.Name);

            add.Equipment.Location = "Garage";
            add.DoneCommand.Execute(null);

            equipments = DashboardSteps.Shown<EquipmentsViewModel>(fixture);
            Assert.True(AppFixture.WaitFor(() => equipments.Equipments?.Any(e => e.ID.ToString() == id && e.Location == "Garage") == true));
            var stored = DashboardSteps.Stored("equipment", "ID", id);
            Assert.Equal("Garage", (string)stored["Location"]);
            // Saving the edit must not add or drop warranties.
            Assert.Single(stored["EquipmentWarranties"]);
        }

        [Fact]
        public void EquipmentDuplicatedOfflineIsSentWhenBackOnline()
        {
            DashboardSteps.Dashboard(fixture, "bob", "bob123");
            var model = "DUP-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var id = NewWaterHeater(model);
            Synced(id);
            var equipments = OpenEquipments("bob", "bob123", "WO-1003");
            var add = RowAction(equipments, e => e.ID.ToString() == id, AppResources.DuplicateOption);
            Assert.True(add.EquipmentDuplicate);
            // A duplicate starts with an empty serial number, so the copy needs its own.
            Assert.Equal(string.Empty, add.Equipment.SerialNumber);
            add.Equipment.SerialNumber = "S-2";
            try
            {
                // Offline only for the save, so the copy goes through the queue.
                DashboardSteps.Offline(add);
                add.DoneCommand.Execute(null);

                equipments = DashboardSteps.Shown<EquipmentsViewModel>(fixture);
                Assert.True(AppFixture.WaitFor(() => equipments.Equipments?.Count(e => e.ModelNumber == model) == 2));
                var copy = equipments.Equipments.First(e => e.ModelNumber == model && e.SerialNumber == "S-2");
                // The queued "AddEquipment" entry points at the local copy by EntityID.
                Assert.Contains(DashboardSteps.Queue(), q => q.TransactionType == "AddEquipment" && q.EntityID == copy.ID);
            }
            finally { DashboardSteps.Online(); }

            // Waits until no "AddEquipment" entry is left at all, not only the one for this copy.
            Assert.True(AppFixture.WaitFor(() => DashboardSteps.Queue().All(q => q.TransactionType != "AddEquipment")));
            var stored = DashboardSteps.Store("equipment").Where(e => (string)e["ModelNumber"] == model).ToList();
            // Serial numbers are sorted so the order of stored records does not matter.
            Assert.Equal(new[] { "S-1", "S-2" }, stored.Select(e => (string)e["SerialNumber"]).OrderBy(s => s));
            // Each stored record must own a separate warranty ID; the copy's warranty must not
            // reuse the original's.
            Assert.Equal(2, stored.Select(e => (string)e["EquipmentWarranties"][0]["ID"]).Distinct().Count());
            var original = AppFixture.OnMain(() => DataManager.Instance.EquipmentService.GetEquipmentModelWithEquipmentID(Guid.Parse(id)));
            // Duplicating must leave the original's local record with its single warranty.
            Assert.Single(original.Single().EquipmentWarranties);
        }

        [Fact]
        public void LinkingHistoryListsTheLinkedLinesAndOpensTheInvoice()
        {
            var equipments = OpenEquipments("alice", "alice123", "WO-1001");
            var cell = Row(equipments, e => e.ModelNumber == "59SC5A080S17");
            var viewHistory = cell.RowActionsRadioList.First(r => r.Title == AppResources.ViewHistory);
            // "View history" is the preselected row action.
            Assert.True(viewHistory.IsSelected);
            cell.SelectedActionCommand.Execute(viewHistory);
            var history = DashboardSteps.Shown<LinkingHistoryViewModel>(fixture);
            // Linking history loads asynchronously; the furnace is expected to have at least two
            // linked lines.
            Assert.True(AppFixture.WaitFor(() => history.ItemsCount >= 2));
            Assert.Equal("Carrier", history.ManufacturerName);
            var line = history.EquipmentLinkedItems.First(i => i.WorkTicketNo == "WO-0990" && i.Description == "Furnace tune-up");

            history.OpenPopUpCommand.Execute(line);
            // The action passed has only its Title set, so the test relies on the action being
            // matched by title.
            history.SelectedActionCommand.Execute(new RadioStaticList { Title = AppResources.WorkOrderLabel });

            var pdf = DashboardSteps.Shown<PdfViewerViewModel>(fixture);
            Assert.Equal("WO-0990", pdf.NavTitle);
            var bytes = new byte[4];
            // The first four bytes must be the PDF signature "%PDF", showing a PDF file was
            // loaded.
            pdf.ContentStream.Read(bytes, 0, 4);
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bytes));
        }
    }
}
