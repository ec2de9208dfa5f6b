/*
 * Maps one priced line of an estimate option, keyed to both an EstimateOption and a WorkTicket,
 * with linked equipment loaded as children. Price, Quantity and Total are independent stored
 * columns; nothing here computes Total from the others, so it holds whatever value was last
 * written.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS.Estimate
{
    [Table("EstimateItem")]
    public class EstimateItem
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        [ForeignKey(typeof(EstimateOption))]
        public Guid EstimateOptionID { get; set; }

        [ForeignKey(typeof(WorkTicket))]
        public Guid TicketID { get; set; }

        public Guid PriceBookItemID { get; set; }

        public string Description { get; set; }

        public string Note { get; set; }

        public decimal OriginalPrice { get; set; }

        public decimal Price { get; set; }

        public decimal? AgreementPrice { get; set; }

        public decimal Quantity { get; set; }

        public decimal Total { get; set; }

        public bool IsTaxable { get; set; }

        public Guid PriceBucketID { get; set; }

        public Guid ItemStatusID { get; set; }

        public int LineCounter { get; set; }

        public Guid? ServiceAgreementID { get; set; }

        public bool IsUsedToOverridePrice { get; set; }

        public DateTime DeleteDate { get; set; }
        public bool IsDeleted { get; set; }

        public Guid? ConvertedFromEstimateID { get; set; }

        /// <summary>
        /// Filled from EstimateItemLinkedEquipment rows whose EstimatePriceBookItemID equals this
        /// item's ID.
        /// </summary>
        [OneToMany]
        public List<EstimateItemLinkedEquipment> EquipmentPriceBookItemLites { get; set; }
    }
}
