using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    /// <summary>
    /// Keeps the on-device warranty rows in step with server downloads, inserting new IDs and
    /// overwriting matching ones.
    /// </summary>
    public class EquipmentWarrantiesService : Repository<EquipmentWarranty>
    {
        public async Task Save(List<EquipmentWarranty> warranties, Guid EquipmentID)
        {
            // Loads every warranty row once, so each lookup below is in memory rather than a query
            // per record.
            var EquipmentWarranty = await Get();
            for (int i = 0; i < warranties?.Count; i++)
            {
                var isExist = EquipmentWarranty?.FirstOrDefault(x => x.ID == warranties[i].ID);
                if (isExist == null)
                {
                    // New rows are tied to the equipment passed in, whatever EquipmentID the
                    // downloaded record carried.
                    warranties[i].EquipmentID = EquipmentID;
                    await Insert(warranties[i]);
                }
                else
                {
                    isExist.WarrantyTypeID = warranties[i].WarrantyTypeID;
                    isExist.ID = warranties[i].ID;
                    isExist.EquipmentID = EquipmentID;
                    isExist.DeleteDate = warranties[i].DeleteDate;
                    isExist.IsDeleted = warranties[i].IsDeleted;
                    isExist.InstallDate = warranties[i].InstallDate;
                    isExist.ExpirationDate = warranties[i].ExpirationDate;
                    isExist.ModifyDate = warranties[i].ModifyDate;
                    isExist.CreateDate = warranties[i].CreateDate;
                    await Update(isExist);
                }
            }
        }
    }
}
