/*
 * Saves links between job-site equipment and estimate price-book items. An empty table gets the
 * whole batch in one insert; otherwise each link is matched on its equipment and price-book item
 * pair, then inserted or updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    public class EstimateItemLinkedEquipments : Repository<EstimateItemLinkedEquipment>
    {
        public async Task Save(List<EstimateItemLinkedEquipment> itemLinkedEquipment)
        {
            var itemsList = await Get();
            // Only a table with no rows at all takes the bulk insert; a single stored row sends
            // every link through the per-link path.
            if (itemsList?.Count <= 0)
            {
                await InsertAll(itemLinkedEquipment);
            }
            else
            {
                for (int i = 0; i < itemLinkedEquipment.Count; i++)
                {
                    // The match uses the pair of IDs, not the record ID, so an incoming link whose
                    // pair already exists updates that row.
                    var item = itemsList.FirstOrDefault(x => x.JobSiteEquipmentID == itemLinkedEquipment[i].JobSiteEquipmentID && x.EstimatePriceBookItemID == itemLinkedEquipment[i].EstimatePriceBookItemID);
                    if (item == null)
                    {
                        await Insert(itemLinkedEquipment[i]);
                    }
                    else
                    {
                        // The stored row takes the incoming ID, because it was matched on the pair
                        // and its ID may differ.
                        item.ID = itemLinkedEquipment[i].ID;
                        item.JobSiteEquipmentID = itemLinkedEquipment[i].JobSiteEquipmentID;
                        item.EstimatePriceBookItemID = itemLinkedEquipment[i].EstimatePriceBookItemID;
                        await Update(item);
                    }
                }
            }
        }
    }
}
