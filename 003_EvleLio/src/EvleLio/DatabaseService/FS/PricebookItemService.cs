/*
 * Saves pricebook items and builds the pricebook selector queries. Each read starts from
 * Queries.PriceBookSelectorQuery with the location ID put in place of @LocationId. It then appends
 * a fragment for the chosen mode, fills or clears @InCondition, and inserts search text escaped by
 * FormatSearchTextForQuery through string.Format placeholders.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;
using EvleLio.Models;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using EvleLio.Extension;

namespace EvleLio.DatabaseService.FS
{
    public class PricebookItemService : Repository<PricebookItem>
    {
        public async Task Save(List<PricebookItem> pricebookItems)
        {
            var itemsList = await Get();
            if (itemsList?.Count <= 0)
            {
                await InsertAll(pricebookItems);
            }
            else
            {
                foreach (var item in pricebookItems ?? new List<PricebookItem>())
                {
                    var model = await Get(x => x.ID == item.ID);
                    if (model == null)
                        await Insert(item);
                    else
                        await Update(item);
                }
            }
        }

        /// <summary>
        /// CreateIndexes runs before the REINDEX statements, since SQLite fails a REINDEX of an
        /// index name that does not exist. Any exception is printed and swallowed, and the
        /// statements after the failing one do not run.
        /// </summary>
        public async Task ReIndexes()
        {
            try
            {
                SharedCodeUtils.Instance.CreateIndexes(db);
                await db.ExecuteAsync("REINDEX fs_codetypesystem_idx_id");
                await db.ExecuteAsync("REINDEX fs_inventory_idx_isdeleted_inventoryl_itemid");
                await db.ExecuteAsync("REINDEX item_idx_isdeleted_id");
                await db.ExecuteAsync("REINDEX itemalias_idx_isdeleted_itemid");
                await db.ExecuteAsync("REINDEX laboritem_idx_pricebookitemid");
                await db.ExecuteAsync("REINDEX materialitem_idx_pricebookitemid");
                await db.ExecuteAsync("REINDEX pricebookitemprice_idx_isdeleted_pricebookitemid");
                await db.ExecuteAsync("REINDEX pricebookitemprice_idx_pricebookitemid");
                await db.ExecuteAsync("REINDEX productcategory_idx_isdeleted_id");
                await db.ExecuteAsync("REINDEX serviceitem_idx_pricebookitemid");
            }
            catch (Exception ex)
            {
                Utils.Common.PrintMessage("PricebookItemService >> ReIndexes: " + ex.Message);
            }
        }

        public async Task<List<PriceBookItemModel>> CreatePriceBookItemView(Guid? locationId)
        {
            // Convert.ToString on a null locationId gives an empty string, so the placeholder is
            // then replaced with nothing. The full query is written to the console before it runs.
            string query = Queries.PriceBookSelectorQuery.Replace("@LocationId", Convert.ToString(locationId));
            Console.WriteLine("all query " + query);
            return await db.QueryAsync<PriceBookItemModel>(query);
        }

        /// <summary>
        /// Method to fetch  the price book items for selector
        /// </summary>
		public async Task<List<PriceBookItemModel>> GetPriceBookItems(Guid? categoryID, Guid? locationID, 
			string search = null, bool isSearching = false, bool isFrequentlyUsed = false,
	    int limit = 10, int offset = 0)
		{
			List<PriceBookItemModel> resultPriceBookItems = new List<PriceBookItemModel>();
			string query = Queries.PriceBookSelectorQuery.Replace("@LocationId", Convert.ToString(locationID));
			// Paging is bound as parameters and ordered by lower-cased ItemNumber. It is appended
			// after all fragments so that ORDER BY and LIMIT end the statement.
			string limitCondition = " Order By lower(ItemNumber) LIMIT ? OFFSET ?";
			// The frequently-used mode wins when isSearching is also true, and it applies no
			// category filter because @InCondition is cleared.
			if (isFrequentlyUsed)
			{
				query += Queries.PricebookSelectorFrequentlyUsedItems;
				query = query.Replace("@InCondition", string.Empty);
				if (!string.IsNullOrEmpty(search))
				{
					search = FormatSearchTextForQuery(search);
					query += Queries.PricebookFrequentlyUsedSearch;
				}
				// string.Format puts the escaped search text into the query's {0} placeholders.
				// Single quotes were doubled beforehand so the text stays inside a quoted SQL
				// literal.
				query = string.Format(query, search);
				resultPriceBookItems = await db.QueryAsync<PriceBookItemModel>($"{query}{limitCondition}", limit, offset);
			}
			else if (isSearching)
			{
				var categories = await DataManager.Instance.ProductCategoryService.GetCategoyWithChildrenIDList(categoryID);
				// Builds the quoted IN list for the category and its child categories. For
				// example, IDs A and B give 'A','B'.
				string categoryIdsList = string.Format("'{0}'", string.Join("','", categories));
				query = query.Replace("@InCondition", string.Format("  AND CAT.ID IN ({0})", categoryIdsList));
				if (!string.IsNullOrEmpty(search))
				{
					search = FormatSearchTextForQuery(search);
					query += Queries.PricebookSearchQuery;
				}
				query = string.Format(query, search);
				resultPriceBookItems = await db.QueryAsync<PriceBookItemModel>($"{query}{limitCondition}", limit, offset);
			}
			else
			{
				// Without searching, the filter holds only categoryID itself as one quoted ID, so
				// child categories are left out.
				var categoryIdsList = string.Format("'{0}'", string.Join("','", categoryID));
				query = query.Replace("@InCondition", string.Format("  AND CAT.ID IN ({0})", categoryIdsList));
				resultPriceBookItems = await db.QueryAsync<PriceBookItemModel>($"{query}{limitCondition}", limit, offset);
			}

			// Rows are reduced to one per ItemNumber after LIMIT has been applied, so a page can
			// hold fewer than limit rows.
			resultPriceBookItems = resultPriceBookItems.DistinctBy(x => x.ItemNumber).ToList();

			return resultPriceBookItems;
		}

        public async Task<PriceBookItemModel> GetServiceAgreementItemById(Guid ServiceAgreementItemId)
        {
            string query = Queries.GetServiceAgreementItem.Replace("@ServiceAgreementItemID", Convert.ToString(ServiceAgreementItemId));
            var priceBookItemModel = await db.QueryAsync<PriceBookItemModel>(query);
            return priceBookItemModel.FirstOrDefault();
        }
        public async Task<PriceBookItemModel> GetPriceBookItemsByItemNumber(Guid? categoryId, Guid? locationId,
              string itemNo, bool isSearching, bool isFrequentlyUsed)
        {
            itemNo = FormatSearchTextForQuery(itemNo);
            string query = Queries.PriceBookSelectorQuery.Replace("@LocationId", Convert.ToString(locationId));
            query += Queries.PricebookScanSearchQuery;
            query = query.Replace("@InCondition", string.Empty);

            var result = await db.QueryAsync<PriceBookItemModel>(string.Format(query, itemNo?.ToLower()));
            return result?.FirstOrDefault();
        }

        /// <summary>
        /// Applies Common.ReplaceSpecialCharacters, then doubles each single quote as SQL literals
        /// require, so it's becomes it''s.
        /// </summary>
        private string FormatSearchTextForQuery(string searchText)
        {
            searchText = Utils.Common.ReplaceSpecialCharacters(searchText);
            return searchText.Replace("'", "''");
        }
    }
}
