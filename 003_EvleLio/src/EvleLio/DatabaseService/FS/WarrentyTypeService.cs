/*
 * Keeps warranty types in the local store with the same upsert used for warranty terms: a bulk
 * insert into an empty table, otherwise per-ID. Reads them back as WarrantyTypeModel rows through
 * stored SQL queries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Models;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    public class WarrentyTypeService : Repository<WarrantyTypes>
    {
        public async Task Save(List<WarrantyTypes> warrenty)
        {
            var warrentyFromDB = await Get();
            if (warrentyFromDB?.Count <= 0)
            {
                await InsertAll(warrenty);
            }
            else
            {
                foreach (var item in warrenty ?? new List<WarrantyTypes>())
                {
                    var warrentyDB = await Get(x => x.ID == item.ID);
                    if (warrentyDB == null)
                    {
                        await Insert(item);
                    }
                    else
                    {
                        await Update(item);
                    }
                }
            }
        }

        public async Task<List<WarrantyTypeModel>> GetActiveWarrantyModel()
        {
            // The raw query runs through db.QueryAsync, so columns map onto WarrantyTypeModel
            // instead of the WarrantyTypes entity. The query text decides which rows count as
            // active.
            return await db.QueryAsync<WarrantyTypeModel>(Queries.GetActiveWarrantiesModel);
        }

        public async Task<List<WarrantyTypeModel>> GetAllWarrantyModel()
        {
            return await db.QueryAsync<WarrantyTypeModel>(Queries.GetAllWarrantiesModel);
        }

    }
}
