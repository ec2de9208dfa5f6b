/*
 * Maps a compact summary row per estimate, keyed by EstimateID itself, so a plain Insert of a
 * second row for the same estimate fails on the primary key while InsertOrReplace overwrites it.
 */
using SQLite;
using System;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS.Estimate
{
    [Table("EstimateLite")]
    public class EstimateLite
    {
        [PrimaryKey, NotNull]
        public Guid EstimateID { get; set; }
        public string EstimateNo { get; set; }

        public string Description { get; set; }

        public DateTime CreateDate { get; set; }

        public decimal Total { get; set; }

        public string StatusCode { get; set; }

        [ForeignKey(typeof(JobSite))]
        public Guid? JobSiteID { get; set; }

        public Guid CreatedByUserID { get; set; }

        /// <summary>
        /// Unlike CreatedByUserID, AssignedUserID is stored as a string.
        /// </summary>
        public string AssignedUserID { get; set; }

        public Guid? OriginatingWorkTicketId { get; set; }
        public string UserAppointmentStatusCode { get; set; }

        public string UserAppointmentSubStatusCode { get; set; }

        public bool IsCreatedByTechInCurrentSession { get; set; }
    }
}
