/*
 * Adds to the shared discount columns of DiscountBase a nullable link to the EstimateOption the
 * discount belongs to.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace EvleLio.Entity.FS.Estimate
{
    [Table("EstimateDiscount")]
    public class EstimateDiscount : Base.DiscountBase
    {
        [ForeignKey(typeof(EstimateOption))]
        public Guid? EstimateOptionID { get; set; }
    }
}
