/*
 * An agreement item sold at a job site and tied to it by JobSiteId, with dates, interval, price
 * and discount. Its Attachments and Equipments lists gather the ServiceAgreementAttachment and
 * ServiceAgreementEquipment rows that point to it.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace EvleLio.Entity.FS
{
    public class ServiceAgreement
    {
        [PrimaryKey, AutoIncrement]
        public Guid ID { get; set; }

        [ForeignKey(typeof(JobSite))]
        public Guid JobSiteId { get; set; }

        public Guid? ServiceAgreementItemID { get; set; }

        public string AgreementID { get; set; }

        public string ItemDescription { get; set; }

        public string ItemNote { get; set; }

        public DateTime EffectiveDate { get; set; }

        /// <summary>
        /// Nullable, so an agreement may have no end date, while EffectiveDate always holds a
        /// value.
        /// </summary>
        public DateTime? ExpirationDate { get; set; }

        public string Interval { get; set; }

        public string ItemFeaturesAndBenifits { get; set; }

        public decimal? ItemPrice { get; set; }

        public decimal? Discount { get; set; }
        public string CategoryPath { get; set; }

        public Guid OriginWorkTicketPriceBookItemID { get; set; }
        public string ItemNumber { get; set; }

        [OneToMany]
        public List<ServiceAgreementAttachment> Attachments { get; set; }

        [OneToMany]
        public List<ServiceAgreementEquipment> Equipments { get; set; }
    }
}
