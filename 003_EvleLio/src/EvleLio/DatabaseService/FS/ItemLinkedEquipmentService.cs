using System;
using System.Collections.Generic;
using System.Linq;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    /// <summary>
    /// Upserts work ticket item to equipment links, matched on the pair of JobSiteEquipmentID and
    /// WorkticketPriceBookItemID.
    /// </summary>
    public class ItemLinkedEquipmentService : Repository<ItemLinkedEquipment>
    {
        public async System.Threading.Tasks.Task Save(List<ItemLinkedEquipment> itemLinkedEquipment)
        {
            var itemsList = await Get();
            // A null table result makes this comparison false, so the loop then runs with a null
            // list.
            if (itemsList?.Count <= 0)
            {
                await InsertAll(itemLinkedEquipment);
            }
            else
            {
                for (int i = 0; i < itemLinkedEquipment.Count; i++)
                {
                    var item = itemsList.FirstOrDefault(x => x.JobSiteEquipmentID == itemLinkedEquipment[i].JobSiteEquipmentID && x.WorkticketPriceBookItemID == itemLinkedEquipment[i].WorkticketPriceBookItemID);
                    if (item == null)
                    {
                        await Insert(itemLinkedEquipment[i]);
                    }
                    else
                    {
                        // The matched row takes the incoming ID as well as the key fields.
                        item.ID = itemLinkedEquipment[i].ID;
                        item.JobSiteEquipmentID = itemLinkedEquipment[i].JobSiteEquipmentID;
                        item.WorkticketPriceBookItemID = itemLinkedEquipment[i].WorkticketPriceBookItemID;
                        await Update(item);
                    }
                }
            }
        }
    }
}
