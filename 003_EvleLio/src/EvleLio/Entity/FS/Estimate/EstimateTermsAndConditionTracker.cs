/*
 * Stored in table EstimateTermsAndConditionTracker: terms-and-conditions content with a timestamp,
 * tied to a company and a terms-and-conditions Guid.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS.Estimate
{
    [Table(nameof(EstimateTermsAndConditionTracker))]
    public class EstimateTermsAndConditionTracker
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public Guid CompanyID { get; set; }
        public Guid EstimateTermsAndConditionID { get; set; }
        public string Content { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
