/*
 * Saves catalog items and tracks their images. Save records each item's image path as
 * OriginalImageFilePath, then bulk-inserts into an empty table or matches items by ID against one
 * in-memory load of the stored items. UpdateImagePath later replaces an item's path and marks the
 * image as stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    public class ItemService : Repository<Item>
    {
        public new async System.Threading.Tasks.Task Save(List<Item> items)
        {
            // The original path is captured before writing, so new items keep it whether they are
            // inserted in bulk or one at a time.
            items?.ForEach(item =>
            {
                item.OriginalImageFilePath = item.ImagePath;
            });

            var itemsList = await Get();
            // A table with no items takes the bulk insert; any stored item sends every incoming
            // item through the per-item match.
            if (itemsList?.Count <= 0)
            {
                await InsertAll(items);
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var item = itemsList.FirstOrDefault(x => x.ID == items[i].ID);
                    if (item == null)
                    {
                        await Insert(items[i]);
                    }
                    else
                    {
                        // Only the listed fields are copied onto the stored item, so its other
                        // columns keep their stored values.
                        item.CompanyID = items[i].CompanyID;
                        item.ItemNumber = items[i].ItemNumber;
                        item.ShortDescription = items[i].ShortDescription;
                        item.LongDescription = items[i].LongDescription;
                        item.StandardCost = items[i].StandardCost;
                        item.RestrictedIssue = items[i].RestrictedIssue;
                        item.Returnable = items[i].Returnable;
                        item.ImagePath = items[i].ImagePath;
                        item.OriginalImageFilePath = items[i].ImagePath;
                        item.PreferredSuplier = items[i].PreferredSuplier;
                        item.PreferredSuplierItem = items[i].PreferredSuplierItem;
                        item.IsDeleted = items[i].IsDeleted;
                        // An updated item counts as not stored until UpdateImagePath sets the flag
                        // again.
                        item.IsImageStored = false;
                        item.Notes = items[i].Notes;
                        item.BaseUOMID = items[i].BaseUOMID;
                        await Update(item);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the item by ID, swaps in the new path and sets IsImageStored. An unknown ID leaves
        /// everything unchanged.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateImagePath(Guid itemID, string imagePath)
        {
            var item = await Get(x => x.ID == itemID);
            if (item != null)
            {
                item.ImagePath = imagePath;
                item.IsImageStored = true;
                await Update(item);
            }
        }
    }
}
