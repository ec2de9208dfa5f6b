/*
 * Writes estimate items to local storage, rebuilds each item's linked equipment rows, and reads an
 * option's priced items from the V_EstimatePriceItem view. Save updates or inserts each item by
 * ID. It then calls SaveEstimateItemsLinkedEquipments for every item, whichever branch ran.
 */
using System;
using EvleLio.Models;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using SQLite;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EvleLio.DatabaseService.FS.Estimate
{
    public class EstimateItemService : Repository<EstimateItem>
    {
        public async Task Save(List<EstimateItem> estimateItems)
        {
            foreach (var estimateItem in estimateItems)
            {
                var dbEstimateItem = await Get(x => x.ID == estimateItem.ID);
                if (dbEstimateItem != null)
                {
                    // An existing item is written back with the incoming values, and its linked
                    // equipment is rebuilt below.
                    await Update(estimateItem);
                }
                else
                {
                    await Insert(estimateItem);
                }

                await SaveEstimateItemsLinkedEquipments(estimateItem);
            }
        }

        public async Task <List<EstimateOptionItemModel>> GetEstimateOptionItems(Guid estimateOptionID)
        {
            // Raw query on the view; the option ID is bound in its string form to the ?
            // placeholder.
            return await db.QueryAsync<EstimateOptionItemModel>("SELECT * FROM  V_EstimatePriceItem WHERE EstimateOptionID=?", estimateOptionID.ToString());
        }
        /// <summary>
        /// Replaces rather than merges. Every stored linked equipment row whose
        /// EstimatePriceBookItemID equals the item's ID is deleted first, then the item's
        /// EquipmentPriceBookItemLites are saved. The filtering happens in memory after all rows
        /// are loaded. With an empty or null list, the old rows are still removed and nothing new
        /// is saved.
        /// </summary>
        public async Task SaveEstimateItemsLinkedEquipments(EstimateItem estimateItem)
        {
            var estimateItemLinkedEquipments = await DataManager.Instance.EstimateItemLinkedEquipments.Get();
            var estimateLinkedEquipmentItemsToBeDeleted = estimateItemLinkedEquipments?.Where(x => x.EstimatePriceBookItemID == estimateItem.ID)?.ToList();
            if (estimateLinkedEquipmentItemsToBeDeleted?.Count > 0)
            {
                await DataManager.Instance.EstimateItemLinkedEquipments.DeleteAllWithChildren(estimateLinkedEquipmentItemsToBeDeleted);
            }

            if (estimateItem?.EquipmentPriceBookItemLites?.Count() > 0)
            {
                await DataManager.Instance.EstimateItemLinkedEquipments.Save(estimateItem.EquipmentPriceBookItemLites);
            }
        }
    }
}
