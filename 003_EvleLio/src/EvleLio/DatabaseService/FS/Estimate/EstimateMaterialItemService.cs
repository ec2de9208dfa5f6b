/*
 * Saves estimate material items with their location stock entries, and builds the material list
 * for an estimate option. Save inserts or updates each item by ID and then replaces the item's
 * location entries: all stored entries for that item are deleted before its current ones go to the
 * location service, which only inserts IDs it does not already hold.
 * GetEstimateOptionsMaterialItems reads the option's rows from a view and attaches per-location
 * inventory from GetEstimateOptionsMaterialItemInventory. It then sorts each item into the
 * returned list or into one of two strings of item numbers.
 */
using EvleLio.Entity.FS.Estimate;
using EvleLio.Models;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS.Estimate
{
    public class EstimateMaterialItemService : Repository<EstimateMaterialItem>
    {
        /// <summary>
        /// Location replacement runs for every item, whether it was updated or inserted. An empty
        /// list does nothing.
        /// </summary>
        public async Task Save(List<EstimateMaterialItem> estimateMaterialItems)
        {
            foreach (var estimateMaterialItem in estimateMaterialItems)
            {
                var item = await Get(x => x.ID == estimateMaterialItem.ID);
                if (item != null)
                    await Update(estimateMaterialItem);
                else
                    await Insert(estimateMaterialItem);
                await SaveEstimateMaterialItemsLocations(estimateMaterialItem);
            }
        }

        public async Task SaveEstimateMaterialItemsLocations(EstimateMaterialItem estimateMaterialItem)
        {
            // Every stored location entry is loaded and then filtered in memory by item ID. The
            // delete must come first: the location service's Save skips IDs already stored, so
            // without it an edited entry would keep its old values.
            var oldLocations = await DataManager.Instance.EstimateLocationStockInfoService.Get();
            var olderLocations = oldLocations?.Where(x => x.EstimateMaterialItemID == estimateMaterialItem.ID)?.ToList();
            if (olderLocations?.Count > 0)
                await DataManager.Instance.EstimateLocationStockInfoService.DeleteAllWithChildren(olderLocations);
            // When the item has no location entries, the old ones are still deleted, which leaves
            // the item with none.
            if (estimateMaterialItem?.LocationStockInfo?.Count > 0)
            {
                await DataManager.Instance.EstimateLocationStockInfoService.Save(estimateMaterialItem.LocationStockInfo);
            }
        }

        public async Task<Tuple<List<EstimateOptionMaterialItemModel>, string, string>> GetEstimateOptionsMaterialItems(Guid estimateOptionID)
        {
            // Each item number is appended with a trailing ", ", so items A1 and B2 give "A1, B2,
            // ".
            string MaterialsWithNoLocation = string.Empty;
            string MaterialsWithNoInventory = string.Empty;
            var materialItems = await db.QueryAsync<EstimateOptionMaterialItemModel>("SELECT * FROM  V_EstimateMaterialItems WHERE EstimateOptionID=?", estimateOptionID);


            var materials = new List<EstimateOptionMaterialItemModel>();

            if (materialItems?.Count > 0)
            {
                foreach (var material in materialItems)
                {
                    // The inventory list is replaced by a copy ordered by name. If several entries
                    // share the item's LocationID, the lookup below takes the first of them by
                    // name.
                    material.LocationStockInfo = await GetEstimateOptionsMaterialItemInventory(material.ItemId);

                    material.LocationStockInfo = material.LocationStockInfo?.OrderBy(x => x.Name).ToList();

                    // A null result means the item has no inventory row at its own location, and
                    // it goes to the no-inventory string.
                    var location = material.LocationStockInfo?.FirstOrDefault(x => x.LocationId == material.LocationID);
                    if (location != null)
                    {
                        // These values have already been divided by the issue conversion factor in
                        // the inventory query.
                        material.Min = location.Min;
                        material.Max = location.Max;
                        material.ROQ = location.ROQ;
                        material.Critical = location.Critical;
                        material.OpenRestockQuantity = location.OpenRestockQuantity;
                        material.OpenIssueQuantity = location.OpenIssueQuantity;
                        material.OpenTransferQuantityIn = location.OpenTransferQuantityIn;
                        material.OpenTransferQuantityOut = location.OpenTransferQuantityOut;
                        // An item is accepted only if bins are assigned at its location or the
                        // location type is exactly "Free Issue". Otherwise it is reported as
                        // having no location.
                        if (location.AreBinAssigned || location?.LocationType == "Free Issue")
                        {
                            materials.Add(material);
                        }
                        else
                        {
                            MaterialsWithNoLocation = MaterialsWithNoLocation + material.ItemNo + ", ";
                        }
                    }
                    else
                    {
                        MaterialsWithNoInventory = MaterialsWithNoInventory + material.ItemNo + ", ";
                    }
                }
            }

            // Item1 holds the accepted materials, Item2 the item numbers without a bin location,
            // and Item3 the item numbers without inventory at their location.
            return new Tuple<List<EstimateOptionMaterialItemModel>, string, string>(materials, MaterialsWithNoLocation, MaterialsWithNoInventory);
        }

        public async Task<List<Entity.FS.LocationStock>> GetEstimateOptionsMaterialItemInventory(Guid? itemID)
        {
            // Each stock level is divided by IssueConversionFactor and cast to an integer, and a
            // NULL quotient becomes 0. For example, Min 25 with factor 10 gives 2. The inner join
            // drops inventory rows with no matching LocationStock. The left join keeps rows with
            // no unit, leaving the unit name and code empty.
            var inventories = await db.QueryAsync<InventoryModel>("SELECT I.*,CAST( ifnull((I.Critical/I.IssueConversionFactor),0) AS INT) AS Critical," +
                "CAST( ifnull((I.Min / I.IssueConversionFactor), 0) AS INT) AS Min," +
            "CAST( ifnull((I.Max / I.IssueConversionFactor), 0) AS INT) AS Max," +
            "CAST( ifnull((I.ROQ / I.IssueConversionFactor), 0) AS INT) AS ROQ," +
            "CAST( ifnull((I.OpenRestockQuantity / I.IssueConversionFactor), 0) AS INT) AS OpenRestockQuantity," +
            "CAST( ifnull((I.OpenIssueQuantity / I.IssueConversionFactor), 0) AS INT) AS OpenIssueQuantity," +
            "CAST( ifnull((I.OpenTransferQuantityIn / I.IssueConversionFactor), 0) AS INT) AS OpenTransferQuantityIn," +
            "CAST( ifnull((I.OpenTransferQuantityOut / I.IssueConversionFactor), 0) AS INT) AS OpenTransferQuantityOut, I.InventoryLocationID AS LocationID, IL.Name As LocationName, IL.LocationType, CTS.Name As IssueUOMName , CTS.Code As IssueUOMCode FROM FS_Inventory I" +
                            " INNER JOIN LocationStock IL ON I.InventoryLocationID = IL.LocationId" +
                            " LEFT OUTER JOIN FS_CodeTypeSystem CTS ON CTS.ID = I.IssueUOMID where ItemID = ?", itemID.ToString());
            // When the query returns no rows, an empty list is returned rather than null.
            var LocationStockInfo = new List<Entity.FS.LocationStock>();
            if (inventories?.Count > 0)
            {
                foreach (var inventory in inventories)
                {
                    Entity.FS.LocationStock location = new Entity.FS.LocationStock();
                    location.LocationId = inventory.LocationID;
                    location.LocationType = inventory.LocationType;
                    location.UOM = new Entity.FS.CodeTypeSystem()
                    {
                        ID = inventory.IssueUOMID,
                        Name = inventory.IssueUOMName,
                        Code = inventory.IssueUOMCode
                    };
                    location.Name = inventory.LocationName;
                    // QOH is the only quantity converted here rather than in the query, taken from
                    // the raw Quantity column: Quantity 30 with factor 10 gives 3.
                    location.QOH = inventory.Quantity / inventory.IssueConversionFactor;
                    location.AreBinAssigned = inventory.IsBinAssigned;
                    location.Min = inventory.Min;
                    location.Max = inventory.Max;
                    location.ROQ = inventory.ROQ;
                    location.Critical = inventory.Critical;
                    location.OpenRestockQuantity = inventory.OpenRestockQuantity;
                    location.OpenIssueQuantity = inventory.OpenIssueQuantity;
                    location.OpenTransferQuantityIn = inventory.OpenTransferQuantityIn;
                    location.OpenTransferQuantityOut = inventory.OpenTransferQuantityOut;
                    LocationStockInfo.Add(location);
                }
            }
            return LocationStockInfo;
        }
    }
}
