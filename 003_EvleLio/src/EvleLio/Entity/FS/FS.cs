/*
 * Groups the field-service entities shared by estimates and work tickets: service types, tax codes
 * and groups, ticket lines and materials, users, appointments, warranties and ticket attachments.
 * Classes without a Table attribute map to tables named after the class, while User and
 * WorkOrderAttachmentLite take FS_-prefixed names. The class is written Estimate.Estimate because,
 * inside this namespace, Estimate names the child namespace as well as the class.
 */
using SQLite;
using System;
using System.Collections.Generic;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    /// <summary>
    /// A service type row can point at a work ticket, an estimate, or both through two nullable
    /// keys; EntityID is the auto-incremented local key and Id a separate nullable Guid.
    /// </summary>
    public class ServiceType
    {
        [PrimaryKey, AutoIncrement]
        public int EntityID { get; set; }

        public Guid? Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        [ForeignKey(typeof(WorkTicket))]
        public Guid? TicketID { get; set; }

        [ForeignKey(typeof(Estimate.Estimate))]
        public Guid? EstimateID { get; set; }
    }

    /// <summary>
    /// TaxCode and TaxGroup link both ways: TaxGroupID lets the ManyToOne TaxGroup load the parent,
    /// and TaxGroup.TaxCodes collects every TaxCode whose TaxGroupID matches.
    /// </summary>
    public class TaxCode
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public string Name { get; set; }

        public decimal Rate { get; set; }

        public bool IsDeleted { get; set; }

        [ForeignKey(typeof(TaxGroup))]
        public Guid? TaxGroupID { get; set; }

        [ManyToOne]
        public TaxGroup TaxGroup { get; set; }
    }

    public class TaxGroup
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public Guid? CompanyID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Code { get; set; }

        /// <summary>
        /// GroupTax is a stored column; nothing here derives it from the Rate values of TaxCodes.
        /// </summary>
        public decimal GroupTax { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsActive { get; set; }

        [OneToMany]
        public List<TaxCode> TaxCodes { get; set; }
    }

    /// <summary>
    /// Same shape as EstimateDiscount, but the owning key points at a WorkTicket, whose Discount
    /// property loads it one-to-one.
    /// </summary>
    public class TicketDiscount : Base.DiscountBase
    {
        [ForeignKey(typeof(WorkTicket))]
        public Guid? TicketID { get; set; }
    }

    /// <summary>
    /// One priced line on a work ticket; TicketID is non-nullable, so every line holds a ticket
    /// key, and WorkTicket.Items collects lines by it.
    /// </summary>
    public class TicketItem
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public int LineCounter { get; set; }

        public string Description { get; set; }

        public decimal Price { get; set; }

        public decimal? AgreementPrice { get; set; }

        public decimal? OriginalPrice { get; set; }

        public Guid? ServiceAgreementID { get; set; }

        public decimal Quantity { get; set; }

        public decimal TotalPrice { get; set; }

        public string Note { get; set; }

        public bool IsDirty { get; set; }

        public bool IsUsedToOverridePrice { get; set; }

        /// <summary>
        /// ConvertedFromEstimateID has no ForeignKey attribute, so it is kept as a value only and
        /// never loaded into an Estimate.
        /// </summary>
        public Guid? ConvertedFromEstimateID { get; set; }

        public bool IsTaxable { get; set; }

        [ForeignKey(typeof(WorkTicket))]
        public Guid TicketID { get; set; }

        [ForeignKey(typeof(CodeTypeSystem))]
        public Guid StatusID { get; set; }

        [ForeignKey(typeof(CodeTypeSystem))]
        public Guid? WorkStatusID { get; set; }

        public Guid PriceBookItemID { get; set; }

        /// <summary>
        /// Loaded through a ForeignKey to TicketItem on ItemLinkedEquipment, mirroring
        /// EstimateItem.EquipmentPriceBookItemLites.
        /// </summary>
        [OneToMany]
        public List<ItemLinkedEquipment> EquipmentPriceBookItemLites { get; set; }
    }

    /// <summary>
    /// Ticket-side counterpart of EstimateMaterialItem, with added Issue and IssuedQty quantities;
    /// TicketID is nullable, so a material row may exist without a ticket.
    /// </summary>
    public class TicketMaterialItem
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public string ItemNo { get; set; }

        public string Description { get; set; }

        public string LocationMnemonic { get; set; }

        public string Location { get; set; }

        public Guid? LocationID { get; set; }

        public decimal Required { get; set; }

        public decimal Issue { get; set; }

        public decimal IssuedQty { get; set; }

        public string Note { get; set; }

        public int LineCounter { get; set; }

        public int InitialRequired { get; set; }

        public bool Returnable { get; set; }

        [ForeignKey(typeof(Item))]
        public Guid? ItemId { get; set; }

        public Guid? UOMID { get; set; }

        public Guid? ParentPriceBookItemID { get; set; }

        public string ParentItemNo { get; set; }

        public string ParentDescription { get; set; }

        public string ParentLineCounter { get; set; }

        [OneToMany]
        public List<LocationStockInfo> LocationStockInfo { get; set; }

        [ForeignKey(typeof(WorkTicket))]
        public Guid? TicketID { get; set; }
    }

    /// <summary>
    /// Maps to FS_User rather than a table named User. Company is loaded one-to-one with full
    /// cascade, while SecurityRoles and Locations are child lists with no cascade flags.
    /// </summary>
    [Table("FS_User")]
    public class User
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public string UserName { get; set; }

        public string UserNameSuffix { get; set; }

        public string Password { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public string Token { get; set; }

        public bool IsDirty { get; set; }

        public bool GetPrivileges { get; set; }

        public bool IsRememberMe { get; set; }

        public Guid LocationId { get; set; }

        public string mnemonic { get; set; }

        [OneToOne("FK_User_Company", CascadeOperations = CascadeOperation.All)]
        public Company Company { get; set; }

        [OneToMany]
        public List<SecurityRole> SecurityRoles { get; set; }

        [OneToMany]
        public List<LocationStock> Locations { get; set; }
    }

    /// <summary>
    /// An appointment can reference a work ticket, an estimate, or both through nullable keys, and
    /// each side's UserAppointments list collects it by the matching key. StartTime and EndTime are
    /// strings kept apart from AppointmentDate.
    /// </summary>
    public class UserAppointment
    {
        [PrimaryKey, AutoIncrement]
        public Guid ID { get; set; }

        /// <summary>
        /// Full cascade means recursive inserts, reads and deletes on an appointment also reach its
        /// AppointmentUser record.
        /// </summary>
        [OneToOne("FK_UserAppointment_AppointmentUser", CascadeOperations = CascadeOperation.All)]
        public AppointmentUser User { get; set; }

        public string AppointmentType { get; set; }

        public DateTime AppointmentDate { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public string Note { get; set; }

        [ForeignKey(typeof(WorkTicket))]
        public Guid? WorkTicketID { get; set; }

        [ForeignKey(typeof(Estimate.Estimate))]
        public Guid? EstimateID { get; set; }

        public string Status { get; set; }

        public string SubStatus { get; set; }
    }

    /// <summary>
    /// DurationTypeID, UsedInID and CompanyID are plain Guid columns with no ForeignKey attribute,
    /// and DeleteDate stays null until set.
    /// </summary>
    public class WarrantyTypes
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public Guid CompanyID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public Guid DurationTypeID { get; set; }

        public int DurationValue { get; set; }

        public bool LifetimeWarranty { get; set; }

        public Guid UsedInID { get; set; }

        public bool Active { get; set; }

        public DateTime? DeleteDate { get; set; }
    }

    /// <summary>
    /// Holds a warranty term's text content with a timestamp, keyed by Guid.
    /// </summary>
    public class WarrentyTerm
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public string Content { get; set; }

        public DateTime TimeStamp { get; set; }
    }

    /// <summary>
    /// Maps to FS_WorkOrderAttachmentLite. FileStream bytes are stored as a blob alongside the path
    /// columns; WorkTicketID and EstimateOptionID are plain Guid columns with no ForeignKey
    /// attribute.
    /// </summary>
    [Table("FS_WorkOrderAttachmentLite")]
    public class WorkOrderAttachmentLite
    {
        [PrimaryKey, NotNull]
        public Guid? ID { get; set; }

        public Guid WorkTicketID { get; set; }

        public string Description { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsImageStored { get; set; }

        public string OriginalImageFilePath { get; set; }

        public string ImageCroppedType { get; set; }

        public string StorageLocation { get; set; }

        public byte[] FileStream { get; set; }

        public bool IsOffline { get; set; }

        public Guid EstimateOptionID { get; set; }

        public bool IsExternalAttachment { get; set; }

        public DateTime DateTime { get; set; }
    }

    /// <summary>
    /// Scalar columns hold dispatch and customer details. Relationship properties pull in the
    /// promised time, job site, contact, payment, discount, priority, service type and customer
    /// one-to-one with full cascade, and ticket lines, material items, attachments and appointments
    /// as child lists without cascade.
    /// </summary>
    public class WorkTicket
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public string TicketNumber { get; set; }

        public string DispatchComment { get; set; }

        public string Issue { get; set; }

        public DateTime PromisedDate { get; set; }

        public DateTime DispatchedStartDate { get; set; }

        public DateTime DispatchedEndDate { get; set; }

        public string RequestedBy { get; set; }

        public string CustomerPO { get; set; }

        public string CustomerName { get; set; }

        public DateTime CreateDate { get; set; }

        public Guid UserAppointmentId { get; set; }

        public string UserAppointmentType { get; set; }

        /// <summary>
        /// Back-link to the estimate this ticket was converted from; null when the ticket did not
        /// come from an estimate.
        /// </summary>
        [ForeignKey(typeof(Estimate.Estimate))]
        public Guid? ConvertedFromEstimateID { get; set; }

        [ForeignKey(typeof(CodeTypeSystem))]
        public Guid? StatusID { get; set; }

        [ForeignKey(typeof(CodeTypeSystem))]
        public Guid? SubStatusID { get; set; }

        [ForeignKey(typeof(Departments))]
        public Guid? DepartmentID { get; set; }

        [OneToOne("FK_WorkTicket_PromisedTime", CascadeOperations = CascadeOperation.All)]
        public PromisedTime PromisedTime { get; set; }

        [OneToOne("FK_WorkTicket_JobSite", CascadeOperations = CascadeOperation.All)]
        public JobSite JobSite { get; set; }

        [OneToOne("FK_WorkTicket_Contact", CascadeOperations = CascadeOperation.All)]
        public Contact Contact { get; set; }

        [OneToMany]
        public List<TicketItem> Items { get; set; }

        [OneToMany]
        public List<TicketMaterialItem> MaterialItems { get; set; }

        [OneToOne("FK_WorkTicket_Payment", CascadeOperations = CascadeOperation.All)]
        public Payment Payment { get; set; }

        /// <summary>
        /// Because of CascadeOperation.All, a recursive delete of the ticket also deletes its
        /// TicketDiscount.
        /// </summary>
        [OneToOne("FK_WorkTicket_Discount", CascadeOperations = CascadeOperation.All)]
        public TicketDiscount Discount { get; set; }

        [OneToOne("FK_WorkTicket_Priority", CascadeOperations = CascadeOperation.All)]
        public Priority Priority { get; set; }

        [OneToOne("FK_WorkTicket_ServiceType", CascadeOperations = CascadeOperation.All)]
        public ServiceType ServiceType { get; set; }

        [OneToOne("FK_WorkTicket_Customer", CascadeOperations = CascadeOperation.All)]
        public Customer Customer { get; set; }

        [OneToMany]
        public List<WorkOrderAttachmentLite> Attachments { get; set; }

        [OneToMany]
        public List<UserAppointment> UserAppointments { get; set; }
    }
}
