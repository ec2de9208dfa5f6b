/*
 * Saves lists of service items and records where each item's image is stored. Save first copies
 * each incoming ImagePath into OriginalImageFilePath. It then bulk-inserts when the table is
 * empty, and otherwise inserts or updates item by item by ID. An update overwrites the stored
 * row's fields and resets IsImageStored to false, while UpdateImagePath sets a new ImagePath and
 * marks IsImageStored true, so a later Save clears the flag that UpdateImagePath set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.DatabaseService.FS
{
    /// <summary>
    /// Service service
    /// </summary>
    public class ServiceItemService : Repository<ServiceItem>
    {
        /// <summary>
        /// Save
        /// </summary>
        /// <param name="serviceItem"></param>
        /// <returns></returns>
        public async Task Save(List<ServiceItem> serviceItem)
        {
            // The copy runs before either branch, so both the bulk and the per-item paths keep the
            // path as received.
            serviceItem?.ForEach((item) =>
                {
                    item.OriginalImageFilePath = item.ImagePath;
                });
            List<ServiceItem> serviceItems = await Get();
            // Only a count of 0 takes the bulk path; a null result makes the lifted comparison
            // false and falls through to the per-item loop.
            if (serviceItems?.Count <= 0)
            {
                await InsertAll(serviceItem);
            }
            else
            {
                // Each item is awaited in turn, so Save returns only after these writes finish.
                foreach (ServiceItem item in serviceItem ?? Enumerable.Empty<ServiceItem>())
                {
                    ServiceItem storedServiceItem = await Get(x => x.ID == item.ID);
                    if (storedServiceItem == null)
                    {
                        await Insert(item);
                    }
                    else
                    {
                        storedServiceItem.Description = item.Description;
                        storedServiceItem.ItemNumber = item.ItemNumber;
                        storedServiceItem.Description = item.Description;
                        storedServiceItem.Note = item.Note;
                        storedServiceItem.ImagePath = item.ImagePath;
                        storedServiceItem.OriginalImageFilePath = item.ImagePath;
                        storedServiceItem.IsDirty = item.IsDirty;
                        // The image is treated as not stored after every update, whatever the
                        // incoming flag says.
                        storedServiceItem.IsImageStored = false;
                        await Update(storedServiceItem);
                    }
                }
            }
        }

        /// <summary>
        /// UpdateImagePath
        /// </summary>
        /// <param name="itemID"></param>
        /// <param name="imagePath"></param>
        /// <returns></returns>
        public async Task UpdateImagePath(Guid itemID, string imagePath)
        {
            // An unknown ID is ignored; no row is created.
            ServiceItem item = await Get(x => x.ID == itemID);
            if (item != null)
            {
                item.ImagePath = imagePath;
                item.IsImageStored = true;
                await Update(item);
            }
        }
    }
}
