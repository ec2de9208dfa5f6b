/*
 * Maps the Estimate table for the SQLite-net ORM, with SQLiteNetExtensions attributes describing
 * how an estimate links to status codes, job site, department, priority, options, appointments,
 * payment and work tickets. Scalar properties become columns. Properties tagged OneToOne or
 * OneToMany are relationship attributes, which derive from Ignore, so they get no column and are
 * filled or saved only by the extension's WithChildren calls.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Linq;

namespace EvleLio.Entity.FS.Estimate
{
    [Table("Estimate")]
    public class Estimate
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public string EstimateNo { get; set; }

        public string Description { get; set; }

        [ForeignKey(typeof(CodeTypeSystem))]
        public Guid StatusID { get; set; }

        [ForeignKey(typeof(CodeTypeSystem))]
        public Guid? SubStatusID { get; set; }

        /// <summary>
        /// Work ticket where this estimate has been created from
        /// </summary>
        [ForeignKey(typeof(WorkTicket))]
        public Guid? OriginWorkTicketID { get; set; }

        [ForeignKey(typeof(JobSite))]
        public Guid JobSiteID { get; set; }

        [ForeignKey(typeof(Departments))]
        public Guid? DepartmentID { get; set; }

        /// <summary>
        /// ServiceTypeID references EstimateServiceType, a different type from the ServiceType
        /// object loaded one-to-one below, and the two are set independently.
        /// </summary>
        [ForeignKey(typeof(EstimateServiceType))]
        public Guid? ServiceTypeID { get; set; }

        public Guid? OwnerUserID { get; set; }

        [ForeignKey(typeof(PriorityLookup))]
        public Guid? PriorityID { get; set; }

        /// <summary>
        /// With CascadeOperation.All, recursive inserts, reads and deletes on an estimate also
        /// reach its PromisedTime; the string argument names the foreign-key property that pairs
        /// the two rows.
        /// </summary>
        [OneToOne("FK_Estimate_PromisedTime", CascadeOperations = CascadeOperation.All)]
        public PromisedTime PromisedTime { get; set; }

        public TimeSpan? Duration { get; set; }

        public DateTime ExpirationDate { get; set; }

        public string CustomerSignImg { get; set; }

        public string CustomerSignText { get; set; }

        public Guid? TermsAndConditionTrackerID { get; set; }

        public Guid? AccountingIntegrationID { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime ModifyDate { get; set; }

        public string InternalNote { get; set; }

        public string ExternalNote { get; set; }

        public string Status { get; set; }

        public decimal Total { get; set; }

        public string TicketNumber { get; set; }

        public string DispatchComment { get; set; }

        public string Issue { get; set; }

        public DateTime PromisedDate { get; set; }

        public DateTime DispatchedStartDate { get; set; }

        public DateTime DispatchedEndDate { get; set; }

        public string RequestedBy { get; set; }

        public string CustomerPO { get; set; }

        public string CustomerName { get; set; }

        public DateTime DateTime { get; set; }

        public Guid? UserAppointmentId { get; set; }

        public bool IsDownloadedFromServer { get; set; }

        /// <summary>
        /// IsUsedToCreateWorkTicket and MergedIntoWorkTicketId are plain columns; unlike
        /// OriginWorkTicketID they carry no ForeignKey attribute, so the extension never follows
        /// them to a WorkTicket.
        /// </summary>
        public bool IsUsedToCreateWorkTicket { get; set; }

        public Guid? MergedIntoWorkTicketId { get; set; }

        [OneToOne("FK_Estimate_JobSite", CascadeOperations = CascadeOperation.All)]
        public JobSite JobSite { get; set; }
        [OneToOne("FK_Estimate_Contact", CascadeOperations = CascadeOperation.All)]
        public Contact Contact { get; set; }
        [OneToOne("FK_Estimate_Priority", CascadeOperations = CascadeOperation.All)]
        public Priority Priority { get; set; }
        [OneToOne("FK_Estimate_ServiceType", CascadeOperations = CascadeOperation.All)]
        public ServiceType ServiceType { get; set; }
        [OneToOne("FK_Estimate_Customer", CascadeOperations = CascadeOperation.All)]
        public Customer Customer { get; set; }
        /// <summary>
        /// Loaded from UserAppointment rows whose EstimateID matches this estimate's ID. With no
        /// cascade flags, GetWithChildren still fills this level, but recursive inserts and deletes
        /// of the estimate leave the appointment rows alone.
        /// </summary>
        [OneToMany]
        public List<UserAppointment> UserAppointments { get; set; }

        /// <summary>
        /// The extension finds these children through a ForeignKey to Estimate declared on
        /// EstimateOption, again without cascade.
        /// </summary>
        [OneToMany]
        public List<EstimateOption> Options { get; set; }
        [OneToOne("FK_Estimate_Payment", CascadeOperations = CascadeOperation.All)]
        public EstimatePayment Payment { get; set; }

    }
}
