/*
 * Persists a ticket's line items and their linked equipment through the repository base and
 * DataManager's ItemLinkedEquipmentService, and looks up status IDs in the code tables. Save only
 * adds items whose ID is not yet stored. Update rewrites matching rows field by field and inserts
 * the rest. In both, each item's equipment links are written after the item itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Entity.FS;

namespace EvleLio.DatabaseService.FS
{
    public class TicketItemService : EvleLio.Utils.Repository<TicketItem>
    {
        public async Task Save(List<TicketItem> ticketItems, Guid ticketID)
        {
            foreach (var item in ticketItems)
            {
                // An item already stored under this ID is left untouched and keeps its TicketID;
                // only new items are stamped with ticketID and inserted with their children.
                if (await Get(x => x.ID == item.ID) == null)
                {
                    item.TicketID = ticketID;
                    await InsertWithChildren(item);
                }
                // This runs for new and existing items alike, so equipment links are saved even
                // when the item row was skipped.
                if (item?.EquipmentPriceBookItemLites?.Count() > 0)
                {
                    await Utils.DataManager.Instance.ItemLinkedEquipmentService.Save(item.EquipmentPriceBookItemLites);
                }
            }
        }

        public async Task Update(List<TicketItem> ticketItems, Guid ticketID)
        {
            var ticketItemsInDB = await Get();
            for (var i = 0; i < ticketItems.Count; i++)
            {
                // A match needs both the same ID and the given ticketID; anything else falls
                // through to Insert. All rows were read once before the loop and are searched in
                // memory.
                var updateItem = ticketItemsInDB?.Where(x => x.ID == ticketItems[i].ID && x.TicketID == ticketID)?.FirstOrDefault();
                if (updateItem != null)
                {
                    updateItem.LineCounter = ticketItems[i].LineCounter;
                    updateItem.Description = ticketItems[i].Description;
                    updateItem.Price = ticketItems[i].Price;
                    updateItem.Quantity = ticketItems[i].Quantity;
                    updateItem.TotalPrice = ticketItems[i].TotalPrice;
                    updateItem.Note = ticketItems[i].Note;
                    updateItem.IsTaxable = ticketItems[i].IsTaxable;
                    updateItem.StatusID = ticketItems[i].StatusID;
                    updateItem.WorkStatusID = ticketItems[i].WorkStatusID;
                    updateItem.PriceBookItemID = ticketItems[i].PriceBookItemID;
                    updateItem.IsUsedToOverridePrice = ticketItems[i].IsUsedToOverridePrice;
                    updateItem.ServiceAgreementID = ticketItems[i].ServiceAgreementID;
                    updateItem.ConvertedFromEstimateID = ticketItems[i].ConvertedFromEstimateID;
                    await Update(updateItem);
                }
                else
                {
                    ticketItems[i].TicketID = ticketID;
                    // Plain Insert is used here, unlike Save, which uses InsertWithChildren.
                    await Insert(ticketItems[i]);
                }
                // Equipment links are replaced, not merged: every stored link pointing at this
                // item's ID is deleted, then the incoming list is saved, so an item with an empty
                // list ends with no links.
                var linkedEquipments = await Utils.DataManager.Instance.ItemLinkedEquipmentService.Get();
                var linkedEquipmentsInDB = linkedEquipments?.Where(x => x.WorkticketPriceBookItemID == ticketItems[i].ID)?.ToList();
                if (linkedEquipmentsInDB?.Count > 0)
                {
                    await Utils.DataManager.Instance.ItemLinkedEquipmentService.DeleteAllWithChildren(linkedEquipmentsInDB);
                }
                if (ticketItems[i]?.EquipmentPriceBookItemLites?.Count() > 0)
                {
                    await Utils.DataManager.Instance.ItemLinkedEquipmentService.Save(ticketItems[i].EquipmentPriceBookItemLites);
                }
            }
        }

        public async Task<Guid> GetStatusId()
        {
            // The LIKE wildcards match any status code containing Approved under any code type
            // containing WorkTicketItemStatus; when several rows match, the first returned ID
            // wins, and Guid.Empty means none matched.
            var result = await this.db.QueryAsync<CodeTypeSystem>($@"SELECT CTS.ID FROM FS_CodeTypeSystem CTS INNER JOIN FS_CodeType CT ON CT.ID = CTS.CodeTypeID 
                                    WHERE CT.Code LIKE '%WorkTicketItemStatus%' 
                                    AND CTS.Code LIKE '%{ "Approved" }%'");
            if (result?.FirstOrDefault() != null)
            {
                return result.FirstOrDefault().ID;
            }
            return Guid.Empty;
        }
        public async Task<Guid> GetWorkStatusId(string code)
        {
            // Spaces are removed before matching, so a caller passing "In Progress" searches for
            // codes containing "InProgress".
            code = code.Replace(" ", string.Empty);
            var result = await this.db.QueryAsync<CodeTypeSystem>(@"SELECT CTS.ID FROM FS_CodeTypeSystem CTS INNER JOIN FS_CodeType CT ON CT.ID = CTS.CodeTypeID 
                                 WHERE CT.Code LIKE '%WorkTicketItemWorkStatus%'
                                 AND CTS.Code LIKE ?", "%" + code + "%");
            if (result?.FirstOrDefault() != null)
            {
                return result.FirstOrDefault().ID;
            }
            return Guid.Empty;
        }
    }
}
