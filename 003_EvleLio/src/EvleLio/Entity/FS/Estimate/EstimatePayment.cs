/*
 * Payment totals for an estimate, keyed by their own Guid; EstimateID is a nullable foreign key,
 * so a row can exist without an estimate.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS.Estimate
{
    public class EstimatePayment
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public decimal TotalApprovedPrice { get; set; }
        public decimal NetTaxable { get; set; }
        public decimal TaxedAmount { get; set; }
        public decimal TotalDiscount { get; set; }

        public Guid? TaxGroupID { get; set; }

        [ForeignKey(typeof(Estimate))]
        public Guid? EstimateID { get; set; }
    }
}
