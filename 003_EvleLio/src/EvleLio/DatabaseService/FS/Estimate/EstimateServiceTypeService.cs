/*
 * Upserts estimate service types one at a time, querying the stored row by ID for each incoming
 * item.
 */
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS.Estimate
{
    public class EstimateServiceTypeService : Repository<EstimateServiceType>
    {
        public async Task Save(List<EstimateServiceType> estimateServiceTypes)
        {
            // Each item costs one lookup plus one write; an empty list writes nothing and a null
            // list throws here.
            foreach (var estimateServiceType in estimateServiceTypes)
            {
                var storedServiceType = await Get(x => x.ID == estimateServiceType.ID);

                // A match gets only the listed columns copied from the incoming item, then is
                // updated; other stored columns are kept.
                if (storedServiceType != null)
                {
                    storedServiceType.ID = estimateServiceType.ID;
                    storedServiceType.CompanyID = estimateServiceType.CompanyID;
                    storedServiceType.Name = estimateServiceType.Name;
                    storedServiceType.Description = estimateServiceType.Description;
                    storedServiceType.IsDeleted = estimateServiceType.IsDeleted;
                    storedServiceType.IsActive = estimateServiceType.IsActive;

                    await Update(storedServiceType);
                }
                else
                {
                    await Insert(estimateServiceType);
                }
            }
        }
    }
}
