/*
 * Save upserts promised-time types one at a time by querying each incoming item's ID. Found rows
 * get the listed fields copied from the incoming object and are updated, and any item without a
 * row is inserted as given.
 */
using System;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using System.Collections.Generic;
using EvleLio.Utils;
using EvleLio.Utils.Connection;

namespace EvleLio.DatabaseService.FS
{
    public class PromisedTimeTypeService : Repository<Entity.FS.PromisedTimeType>
    {

        public async Task Save(List<Entity.FS.PromisedTimeType> promisedTimeTypes)
        {
            foreach (var promisedTimeType in promisedTimeTypes)
            {
                // Each item costs one lookup plus one write, and there is no bulk path for an
                // empty table.
                var pt = await Get(x => x.ID == promisedTimeType.ID, DBType.Default);
                if (pt != null)
                {
                    // The stored object, not the incoming one, is what gets written, so any field
                    // not copied below keeps its stored value.
                    pt.ID = promisedTimeType.ID;
                    pt.CompanyID = promisedTimeType.CompanyID;
                    pt.Name = promisedTimeType.Name;
                    pt.Description = promisedTimeType.Description;
                    pt.IsDeleted = promisedTimeType.IsDeleted;
                    pt.IsActive = promisedTimeType.IsActive;
                    pt.CreatedByUserID = promisedTimeType.CreatedByUserID;
                    pt.ModifiedByUserID = promisedTimeType.ModifiedByUserID;
                    pt.DeleteDate = promisedTimeType.DeleteDate;
                    pt.IsDeleted = promisedTimeType.IsDeleted;
                    pt.BeginTime = promisedTimeType.BeginTime;
                    pt.EndTime = promisedTimeType.EndTime;
                    pt.CreatedDate = promisedTimeType.CreatedDate;
                    pt.ModifyDate = promisedTimeType.ModifyDate;
                    await Update(pt, DBType.Default);
                }
                else
                {
                    await Insert(promisedTimeType, DBType.Default);
                }
            }
        }
    }
}
