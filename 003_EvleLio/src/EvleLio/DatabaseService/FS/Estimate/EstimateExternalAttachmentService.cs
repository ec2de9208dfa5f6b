/*
 * Gives estimate external attachment rows the inherited Repository storage calls and adds none of
 * its own.
 */
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using SQLite;
using System.Linq.Expressions;

namespace EvleLio.DatabaseService.FS.Estimate
{
    public class EstimateExternalAttachmentService : Repository<EstimateExternalAttachment>
    {
       
    }
}
