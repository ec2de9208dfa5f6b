/*
 * Stores a job site's address, coordinates and flags as a row keyed by an auto-assigned integer.
 * The same site ID can therefore be saved once per owning work ticket or estimate, named by
 * TicketID or EstimateID. The equipment, service agreement and estimate lists are relationship
 * properties that the extensions library fills, not columns.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace EvleLio.Entity.FS
{
    public class JobSite
    {
        [PrimaryKey, AutoIncrement]
        public int EntityID { get; set; }
        /// <summary>
        /// This is not the table key, so several rows may share one ID.
        /// </summary>
        public Guid ID { get; set; }
        public string DisplayName { get; set; }
        public string StreetNo { get; set; }
        public string Unit { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Comment { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public bool? ShowTotalSaving { get; set; }
        public bool IsServiceAgreementExist { get; set; }
        public Guid TaxGroupID { get; set; }

        [ForeignKey(typeof(WorkTicket))]
        public Guid? TicketID { get; set; }

        [ForeignKey(typeof(Estimate.Estimate))]
        public Guid? EstimateID { get; set; }

        [OneToMany]
        public List<Equipment> Equipments { get; set; }

        [OneToMany]
        public List<ServiceAgreement> ServiceAgreements { get; set; }

        [OneToMany]
        public List<Estimate.EstimateLite> Estimates { get; set; }

    }
}
