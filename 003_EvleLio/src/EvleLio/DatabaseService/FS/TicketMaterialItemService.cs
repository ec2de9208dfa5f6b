/*
 * Writes a ticket's material items through the repository base, splitting the work between
 * add-if-missing in Save and update-or-insert in Update. Save also passes each item's
 * LocationStockInfo to LocationStockInfoService. Update copies fields onto matching stored rows
 * and saves no stock info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Entity.FS;

namespace EvleLio.DatabaseService.FS
{
    public class TicketMaterialItemService : EvleLio.Utils.Repository<TicketMaterialItem>
    {
        public async Task Save(List<TicketMaterialItem> ticketMaterialItems, Guid ticketID)
        {
            foreach (var item in ticketMaterialItems)
            {
                // Existing rows are skipped, not updated; only unseen IDs get ticketID and are
                // inserted with their children.
                if (await Get(x => x.ID == item.ID) == null)
                {
                    item.TicketID = ticketID;
                    await InsertWithChildren(item);
                }
                // Stock info is saved for every item that has entries, including items that were
                // already stored.
                if (item.LocationStockInfo?.Count > 0)
                {
                    await Utils.DataManager.Instance.LocationStockInfoService.Save(item.LocationStockInfo);
                }
            }
        }

        public async Task Update(List<TicketMaterialItem> ticketMaterialItems, Guid ticketID)
        {
            // One full read of the table is reused for every incoming item in the loop.
            var materialItemsInDb = await Get();
            for (var i = 0; i < ticketMaterialItems.Count; i++)
            {
                // Matching requires the same ID and TicketID; a stored row for another ticket does
                // not count, so the incoming item is inserted instead.
                var updateItem = materialItemsInDb?.Where(x => x.ID == ticketMaterialItems[i].ID && x.TicketID == ticketID)?.FirstOrDefault();
                if (updateItem != null)
                {
                    updateItem.ItemId = ticketMaterialItems[i].ItemId;
                    updateItem.ItemNo = ticketMaterialItems[i].ItemNo;
                    updateItem.Description = ticketMaterialItems[i].Description;
                    updateItem.LocationMnemonic = ticketMaterialItems[i].LocationMnemonic;
                    updateItem.Location = ticketMaterialItems[i].Location;
                    updateItem.LocationID = ticketMaterialItems[i].LocationID;
                    updateItem.Required = ticketMaterialItems[i].Required;
                    updateItem.Issue = ticketMaterialItems[i].Issue;
                    updateItem.IssuedQty = ticketMaterialItems[i].IssuedQty;
                    updateItem.Note = ticketMaterialItems[i].Note;
                    updateItem.LineCounter = ticketMaterialItems[i].LineCounter;
                    updateItem.InitialRequired = ticketMaterialItems[i].InitialRequired;
                    updateItem.ItemId = ticketMaterialItems[i].ItemId;
                    updateItem.UOMID = ticketMaterialItems[i].UOMID;
                    updateItem.ParentPriceBookItemID = ticketMaterialItems[i].ParentPriceBookItemID;
                    updateItem.ParentItemNo = ticketMaterialItems[i].ParentItemNo;
                    updateItem.ParentDescription = ticketMaterialItems[i].ParentDescription;
                    updateItem.ParentLineCounter = ticketMaterialItems[i].ParentLineCounter;
                    updateItem.Returnable = ticketMaterialItems[i].Returnable;
                    // Only the fields copied above change; every other column of the stored row
                    // keeps its current value.
                    await Update(updateItem);
                }
                else
                {
                    ticketMaterialItems[i].TicketID = ticketID;
                    // New items are stamped with ticketID and inserted without children, and their
                    // LocationStockInfo is not saved here.
                    await  Insert(ticketMaterialItems[i]);
                }
            }
        }
    }
}
