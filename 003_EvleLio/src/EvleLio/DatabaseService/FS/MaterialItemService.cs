/*
 * Stores material items in the local SQLite database and reads them back for material selection,
 * searching and inventory screens. Each read builds SQL from `Queries` fragments, then quotes and
 * splices category, item or price-book IDs into an `@InCondition` placeholder and fills format
 * slots with the location and search text. When a location is given, the rows are joined in memory
 * with inventory rows through `GetLocationBasedItems` or
 * `GetMaterialsAssociatesWithLocationBasedItems`. Both of these use `GetMaterialItemsInfo` to
 * rebuild each item's `Locations` list.
 */
using EvleLio.Entity.FS;
using EvleLio.Extension;
using EvleLio.Models;
using EvleLio.Utils;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace EvleLio.DatabaseService.FS
{
    public class MaterialItemService : Repository<MaterialItem>
    {

        /// <summary>
        /// Upserts a batch of items. The batch is inserted in one call only when the stored table
        /// comes back as an empty list. A null result from `Get(1)` fails the `&lt;= 0` test and
        /// goes to the per-item path.
        /// </summary>
        public async Task Save(List<MaterialItem> entity)
        {
            var materialItems = await Get(1);
            if(materialItems?.Count<= 0)
            await InsertAll(entity, 1);
            else
            {
                // Each item is awaited in turn, so Save returns after these inserts and updates
                // finish and their exceptions reach the caller.
                foreach (var item in entity ?? new List<MaterialItem>())
                {
                    // An item whose ID is not stored is inserted, and an item whose ID is stored
                    // is updated.
                    if (await Get(x => x.ID == item.ID, 1) == null)
                        await Insert(item, 1);
                    else
                        await Update(item, 1);
                }
            }
        }
        public async Task CreateMaterialItemView()
        {
            await db.ExecuteAsync(Queries.ViewMaterialSelector);
        }
        /// <summary>
        /// Loads one page of items in one of three modes. Frequently-used mode takes priority over
        /// search mode, and the default mode is a single-category listing. Any location filtering
        /// and de-duplication happen after the SQL LIMIT. So a page asked for with limit 10 can
        /// come back with fewer than 10 items.
        /// </summary>
        public async Task<List<MaterialItemModel>> GetMaterialItems(Guid? categoryID, Guid locationID, string search = null, bool isSearching = false, bool isFrequentlyUsed = false, int limit = 10, int offset = 0)
        {
            List<MaterialItemModel> materialItems = null;
            string query = Queries.GetMaterialItemsBaseQuery;
            // LIMIT and OFFSET are bound as parameters. For example, limit 10 with offset 20
            // returns rows 21 to 30 in lower-cased ItemNumber order.
            string rowsLimitCondition = " Order By lower(ItemNumber) LIMIT ? OFFSET ?";
            if (isFrequentlyUsed)
            {
                query += Queries.GetMaterialSelectorFrequentlyUsedItems;
                if (!string.IsNullOrEmpty(search))
                {
                    // The search text is escaped before it is placed into the query. This is
                    // needed because the search text goes into the SQL by `String.Format`, not by
                    // a parameter.
                    search = FormatSearchTextForQuery(search);
                    query += Queries.MaterialSearchQuery;
                }
                // `locationID` fills format slot `{0}` and the escaped search text fills `{1}`.
                // When no search fragment was appended, the search argument is simply unused.
                query = String.Format(query, locationID, search);
                materialItems = await db.QueryAsync<MaterialItemModel>(query + rowsLimitCondition, limit, offset);

            }
            else if (isSearching)
            {
                // Search mode widens the chosen category to that category plus its child
                // categories.
                List<Guid> categoryIDs = await DataManager.Instance.ProductCategoryService.GetCategoyWithChildrenIDList(categoryID);
                // Builds a quoted IN list. For example, IDs A and B become `'A','B'`, which
                // replaces `@InCondition` in the hierarchy fragment.
                var conditions = "'" + string.Join("','", categoryIDs) + "'";
                query += Queries.GetHiearichyMaterialItems;
                query = query.Replace("@InCondition", conditions);
                if (!string.IsNullOrEmpty(search))
                {
                    search = FormatSearchTextForQuery(search);
                    query += Queries.MaterialSearchQuery;
                }
                query = String.Format(query, locationID, search);
                materialItems = await db.QueryAsync<MaterialItemModel>(query + rowsLimitCondition, limit, offset);

            }
            else
            {
                // The default mode uses only the given category ID, wrapped in quotes. It has no
                // search text, so only `locationID` is formatted into the query.
                var conditions = "'" + string.Join("','", categoryID) + "'";
                query += Queries.GetHiearichyMaterialItems;
                query = query.Replace("@InCondition", conditions);
                query = String.Format(query, locationID);
                materialItems = await db.QueryAsync<MaterialItemModel>(query + rowsLimitCondition, limit, offset);
            }

            // `Guid.Empty` means no location. In that case the rows from SQL are kept as they are,
            // without inventory details.
            if (!locationID.Equals(Guid.Empty))
            {
                materialItems = await GetLocationBasedItems(materialItems, locationID);
            }
            // Keeps one entry per ItemNumber and sorts case-insensitively. This makes the final
            // list order match the SQL ORDER BY even after the in-memory regrouping.
            materialItems = materialItems?.DistinctBy(x => x.ItemNumber)?.OrderBy(x => x.ItemNumber?.ToLower())?.ToList();

            return materialItems;
        }
        /// <summary>
        /// Get material count. incase of showing material serach result total count 
        /// </summary>
        public async Task<int> GetMaterialsTotalCount(Guid categoryID, Guid locationID, bool isFrequentlyUsed, bool isSearching, string searchText)
        {
            int count = 0;
            string query = Queries.MaterialsCountBaseQuery;
            if (isFrequentlyUsed)
            {
                query += Queries.GetMaterialSelectorFrequentlyUsedItems;
                if (!string.IsNullOrEmpty(searchText))
                {
                    searchText = FormatSearchTextForQuery(searchText);
                    query += Queries.MaterialSearchQuery;
                }
                query = String.Format(query, locationID, searchText);
                count = await db.ExecuteScalarAsync<int>(query);

            }
            else if (isSearching)
            {
                var categoryIDs = await DataManager.Instance.ProductCategoryService.GetCategoyWithChildrenIDList(categoryID);
                var conditions = "'" + string.Join("','", categoryIDs) + "'";
                query += Queries.GetHiearichyMaterialItems;
                query = query.Replace("@InCondition", conditions);
                if (!string.IsNullOrEmpty(searchText))
                {
                    searchText = FormatSearchTextForQuery(searchText);
                    query += Queries.MaterialSearchQuery;
                }
                query = String.Format(query, locationID, searchText);
                count = await db.ExecuteScalarAsync<int>(query);

            }
            return count;
        }
        /// <summary>
        /// Returns three things for a set of price-book items. The first is the associated material
        /// rows, which are expanded with inventory when a location is given. The second and third
        /// are comma-joined item numbers that have no inventory, and no inventory at bins, at the
        /// location.
        /// </summary>
        public async Task<Tuple<List<MaterialItemModel>,string, string>> GetMaterialItemsAssociatedWithPricebookItems(Guid locationID, List<Guid?> pricebookItemIds)
        {
            var cond = "'" + string.Join("','", pricebookItemIds) + "'";
            var query = Queries.MaterialItemsForPriceBookItems.Replace("@InCondition",cond);
            var associatedItems = await db.QueryAsync<MaterialItemModel>(query);
            if (!locationID.Equals(Guid.Empty))
            {
                // This uses the variant that keeps every row at the location. The single-ID
                // overload below instead keeps one row per item.
                associatedItems = await GetMaterialsAssociatesWithLocationBasedItems(associatedItems,locationID);
            }
            var itemsWithoutInv = await GetMaterialItmsWithoutInv(locationID, pricebookItemIds);
            var itemsWithoutInvBin = await GetMaterialItmsWithoutInvAtBins(locationID, pricebookItemIds);
            return new Tuple<List<MaterialItemModel>,string, string>(associatedItems,itemsWithoutInv, itemsWithoutInvBin);
        }

        public async Task<List<MaterialItemModel>> GetMaterialsAssociatedWithPricebookItems(Guid locationID, Guid pricebookItemId)
        {
            // `string.Join` on a single Guid yields just that ID, so the IN list has exactly one
            // quoted value.
            var cond = "'" + string.Join("','", pricebookItemId) + "'";
            var query = Queries.MaterialItemsForPriceBookItems.Replace("@InCondition",cond);
            var associatedItems = await db.QueryAsync<MaterialItemModel>(query);
            if (!locationID.Equals(Guid.Empty))
            {
                associatedItems = await GetLocationBasedItems(associatedItems,locationID);
            }
            return associatedItems;
        }


        public async Task<List<MaterialItemModel>> GetMaterialItemsForMaterialInventory(Guid locationID, Guid itemId)
        {
            // Reads every selector-view row for one item.
            var query = $"Select * from V_MaterialSelector WHERE ItemID='{itemId}'";
            var materialItems = await db.QueryAsync<MaterialItemModel>(query);
            if (!locationID.Equals(Guid.Empty))
            {
                materialItems = await GetLocationBasedItems(materialItems, locationID);
            }
            return materialItems;
        }

        public async Task<string> GetMaterialItmsWithoutInv(Guid locationID, List<Guid?> pricebookItemIds)
        {
            var criteria = "'" + string.Join("','", pricebookItemIds) + "'";
            // Both placeholders are replaced textually, and the location is wrapped in quotes to
            // form a SQL literal.
            var query = Queries.MaterialItemsWithoutInvs.Replace("@InCondition", criteria).Replace("@LocationId", $"'{locationID}'");
            var associatedItems = await db.QueryAsync<MaterialItemModel>(query);
            // An empty result gives an empty string. Otherwise the item numbers are comma-joined,
            // for example `A1,B2`.
            return string.Join(",", associatedItems.Select(x => x.ItemNumber));
        }
        public async Task<string> GetMaterialItmsWithoutInvAtBins(Guid locationID, List<Guid?> pricebookItemIds)
        {
            var criteria = "'" + string.Join("','", pricebookItemIds) + "'";
            var query = Queries.MaterialItemsWithoutInvAtBins.Replace("@InCondition", criteria).Replace("@LocationId", $"'{locationID}'"); 
            var associatedItems = await db.QueryAsync<MaterialItemModel>(query);
            return string.Join(",", associatedItems.Select(x => x.ItemNumber));
        }

        /// <summary>
        /// Get list of material inventory information of associated location
        /// </summary>
        public async Task<List<MaterialItemModel>> GetLocationBasedItems(List<MaterialItemModel> materialItems, Guid locationID)
        {
            var itemIDs = materialItems.Select(x => x.ItemID);
            var conditions = "'" + string.Join("','", itemIDs) + "'";

            var query = Queries.GetInventoryForMaterialItems.Replace("@InCondition", conditions);
            var inventoryItems =await this.db.QueryAsync<MaterialItemModel>(query);
            // `GroupBy` keeps the order in which each ItemID first appears in the inventory rows.
            var itemGroups = inventoryItems.GroupBy(x => x.ItemID)?.ToList();
            var locationMaterialItems = new List<MaterialItemModel>();
            itemGroups.ForEach(key =>
            {
                var item = materialItems.FirstOrDefault((x) =>
                {
                    return x.ItemID == key.Key && x.LocationID == locationID;
                });
                if (item != null && key.ToList().Count > 0) 
                {
                    // `GetMaterialItemsInfo` changes and returns the same object. As a result,
                    // items in the caller's list are updated in place.
                    item= GetMaterialItemsInfo(item,key);
                    locationMaterialItems.Add(item);
                }
                else
                {
                    item = materialItems.FirstOrDefault((x) =>
                    {
                        return x.ItemID == key.Key;
                    });
                    if (item != null)
                    {
                        item = GetMaterialItemsInfo(item, key);
                        locationMaterialItems.Add(item);
                    }
                }
            });
            return locationMaterialItems;
        }

        /// <summary>
        /// Get list of material inventory information of associated location
        /// </summary>
        public async Task<List<MaterialItemModel>> GetMaterialsAssociatesWithLocationBasedItems(List<MaterialItemModel> materialItems, Guid locationID)
        {
            var itemIDs = materialItems.Select(x => x.ItemID);
            var conditions = "'" + string.Join("','", itemIDs) + "'";

            var query = Queries.GetInventoryForMaterialItems.Replace("@InCondition", conditions);
            var inventoryItems = await this.db.QueryAsync<MaterialItemModel>(query);
            var itemGroups = inventoryItems.GroupBy(x => x.ItemID)?.ToList();
            var locationMaterialItems = new List<MaterialItemModel>();
            itemGroups.ForEach(key =>
            {
                foreach (var item in materialItems.Where((x) =>
                {
                    return x.ItemID == key.Key && x.LocationID == locationID;
                })) 
                {
                    if (item != null && key.ToList().Count > 0)
                    {
                        var locationItem = GetMaterialItemsInfo(item,key);
                        locationMaterialItems.Add(locationItem);
                    }
                    else
                    {
                        foreach (var matchingItem in materialItems.Where((x) =>
                        {
                            return x.ItemID == key.Key;
                        }))
                        {
                            if (matchingItem != null)
                            {
                                var locationItem = GetMaterialItemsInfo(matchingItem, key);
                                locationMaterialItems.Add(locationItem);
                            }
                        }
                    }
                }
            });
            return locationMaterialItems;
        }

        /// <summary>
        /// Replaces the item's `Locations` with one `LocationStock` per inventory row that has a
        /// non-empty LocationID. Null text fields become empty strings, and `IsBinAssigned`
        /// defaults to false. Any existing entries are cleared first, so calling it twice gives the
        /// same list rather than duplicates.
        /// </summary>
        public MaterialItemModel GetMaterialItemsInfo(MaterialItemModel item, IGrouping<Guid, MaterialItemModel> key)
        {
            if(item.Locations == null)
            {
                item.Locations = new List<LocationStock>();
            }
            item?.Locations?.Clear();
            foreach (var inventoryLocation in key.ToList())
            {
                if (inventoryLocation != null && inventoryLocation.LocationID != Guid.Empty)
                {
                    item.Locations.Add(new LocationStock
                    {
                        LocationId = inventoryLocation?.LocationID ?? Guid.NewGuid(),
                        UOM = new CodeTypeSystem {
                            ID = inventoryLocation?.IssueUOMID ?? Guid.NewGuid(),
                            Code = inventoryLocation?.IssueUOMCode ?? "",
                            Name = inventoryLocation?.IssueUOMName ?? ""
                        },
                        QOH = Convert.ToDecimal(inventoryLocation.Quantity),
                        Name = inventoryLocation?.LocationName ?? "",
                        Mnemonic = inventoryLocation?.Mnemonic ?? "",
                        LocationType = inventoryLocation?.LocationType ?? "",
                        AreBinAssigned = inventoryLocation?.IsBinAssigned ?? false
                    });
                }
            }
            // The stock locations are ordered by location Name.
            item.Locations = item.Locations.OrderBy(Item => Item.Name).ToList();
            return item;
        }
        /// <summary>
        /// Looks up an item by scanned item number. The escaped number is lower-cased and formatted
        /// into slot `{1}`, with the location in slot `{0}`.
        /// </summary>
        public async Task<MaterialItemModel> GetMaterialItemsByItemNumber(Guid? locationID, string itemNo)
        {
            itemNo = FormatSearchTextForQuery(itemNo);
            var query = Queries.GetMaterialItemsBaseQuery + Queries.MaterialScanSearchQuery;
            query = String.Format(query, locationID, itemNo?.ToLower());
            var materialItems = await this.db.QueryAsync<MaterialItemModel>(query);
            // A null `locationID` becomes an empty string, which fails to parse. That leaves
            // `location` as `Guid.Empty`, so the inventory join is skipped.
            Guid.TryParse(Convert.ToString(locationID), out Guid location);
            if (!location.Equals(Guid.Empty))
            {
                materialItems = await GetLocationBasedItems(materialItems, location);
            }
            // Returns null when nothing matches.
            return materialItems?.FirstOrDefault();
        }

        /// <summary>
        /// First applies the shared special-character replacement, then doubles single quotes, as
        /// SQL string literals require. For example, `O'Neil` becomes `O''Neil`.
        /// </summary>
        private string FormatSearchTextForQuery(string searchText)
        {
            searchText = Utils.Common.ReplaceSpecialCharacters(searchText);
            return searchText.Replace("'", "''");
        }
    }

}
