/*
 * Stored in table EstimateOption: one option of an estimate with its price totals and child lists.
 * SQLiteNetExtensions links Items, MaterialItems and Attachments through their foreign keys. It
 * links Discount through FK_Estimate_Discount, and inserts, reads and deletes on the option
 * cascade to that discount.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS.Estimate
{

    [Table(nameof(EstimateOption))]
    public class EstimateOption
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        [ForeignKey(typeof(Estimate))]
        public Guid EstimateID { get; set; }
        public String Name { get; set; }
        public string Description { get; set; }
        public Guid? StatusID { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifyDate { get; set; }
        public DateTime? DeleteDate { get; set; }
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Totals are stored as given; nothing here derives them from the items.
        /// </summary>
        public Decimal TotalApprovedPrice { get; set; }
        public Decimal NetTaxable { get; set; }
        public Decimal TaxedAmount { get; set; }
        public Decimal TotalDiscount { get; set; }
        public Decimal Total { get; set; }


        [OneToMany]
        public List<EstimateItem> Items { get; set; }
        [OneToMany]
        public List<EstimateMaterialItem> MaterialItems { get; set; }
        [OneToMany]
        public List<EstimateAttachment> Attachments { get; set; }
        [OneToOne(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeRead | CascadeOperation.CascadeDelete, ForeignKey = "FK_Estimate_Discount")]
        public EstimateDiscount Discount { get; set; }

    }
}
