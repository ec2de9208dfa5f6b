/*
 * Catalog definition of a service agreement item, tied to a PricebookItem by PriceBookItemID. It
 * holds the length, the duration and interval type IDs, the discount and image data.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    public class ServiceAgreementItem
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public string ItemNumber { get; set; }

        public string Description { get; set; }

        public string Note { get; set; }


        public int Length { get; set; }

        /// <summary>
        /// Refers to type records by a bare Guid with no ForeignKey attribute, so nothing is loaded
        /// for it.
        /// </summary>
        public Guid DurationTypeID { get; set; }

        public Guid IntervalTypeID { get; set; }

        public string Type { get; set; }

        public string FeaturesAndBenefits { get; set; }

        public double Discount { get; set; }

        public string ImagePath { get; set; }

        public bool IsImageStored { get; set; }

        public string OriginalImageFilePath { get; set; }

        [ForeignKey(typeof(PricebookItem))]
        public Guid? PriceBookItemID { get; set; }

        [ManyToOne]
        public PricebookItem PricebookItem { get; set; }
    }
}
