/*
 * Upserts the warranties of one piece of equipment. It loads every stored warranty once and
 * matches each incoming warranty to it by ID in memory. New warranties get the equipment ID and
 * are inserted; matched ones have the incoming fields copied onto the stored record, which is then
 * updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    public class EquipmentWarrantiesService : Repository<EquipmentWarranty>
    {
        public async Task Save(List<EquipmentWarranty> warranties, Guid EquipmentID)
        {
            // The full stored list is read once, so the loop below searches memory and does not
            // query per warranty.
            var storedWarranties = await Get();
            // A null list makes the comparison false, so the loop saves nothing.
            for (int i = 0; i < warranties?.Count; i++)
            {
                var storedWarranty = storedWarranties?.FirstOrDefault(x => x.ID == warranties[i].ID);
                if (storedWarranty == null)
                {
                    warranties[i].EquipmentID = EquipmentID;
                    await Insert(warranties[i]);
                }
                else
                {
                    storedWarranty.WarrantyTypeID = warranties[i].WarrantyTypeID;
                    storedWarranty.ID = warranties[i].ID;
                    // Both branches set EquipmentID to the argument, so a warranty carrying
                    // another equipment ID moves to this one.
                    storedWarranty.EquipmentID = EquipmentID;
                    storedWarranty.DeleteDate = warranties[i].DeleteDate;
                    storedWarranty.IsDeleted = warranties[i].IsDeleted;
                    storedWarranty.InstallDate = warranties[i].InstallDate;
                    storedWarranty.ExpirationDate = warranties[i].ExpirationDate;
                    storedWarranty.ModifyDate = warranties[i].ModifyDate;
                    storedWarranty.CreateDate = warranties[i].CreateDate;
                    await Update(storedWarranty);
                }
            }
        }
    }
}
