/*
 * Upserts estimate terms-and-condition trackers by ID, writing each through the repository's
 * WithChildren insert and update instead of the plain ones the other services use.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS.Estimate
{
    public class EstimateTermsAndConditionTrackerService : Repository<EstimateTermsAndConditionTracker>
    {
        public async Task Save(List<EstimateTermsAndConditionTracker> estimateTermsTrackers)
        {
            foreach (var estimateTracker in estimateTermsTrackers)
            {
                var storedTracker = await Get(x => x.ID == estimateTracker.ID);

                // For a stored tracker only EstimateTermsAndConditionID, Content and TimeStamp are
                // copied from the incoming one; nothing else it carries reaches the saved row.
                if (storedTracker != null)
                {
                    storedTracker.EstimateTermsAndConditionID = estimateTracker.EstimateTermsAndConditionID;
                    storedTracker.Content = estimateTracker.Content;
                    storedTracker.TimeStamp = estimateTracker.TimeStamp;
                    storedTracker.ID = estimateTracker.ID;
                    
                    await UpdateWithChildren(storedTracker);
                }
                else
                {
                    await InsertWithChildren(estimateTracker);
                }
            }
        }
    }
}
