/*
 * Maps a piece of equipment installed at a job site to a SQLite table keyed by Guid. JobSiteID is
 * a required foreign key to JobSite. SQLiteNetExtensions fills the two OneToMany lists from the
 * EquipmentWarranty and ServiceAgreementEquipment rows that point back at this ID.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    public class Equipment
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public bool IsActive { get; set; }
        [ForeignKey(typeof(JobSite)), NotNull]
        public Guid JobSiteID { get; set; }
        public Guid? PriceBookID { get; set; }
        public Guid ManufacturerID { get; set; }
        public string ModelNumber { get; set; }
        public string SerialNumber { get; set; }
        public Guid? CategoryID { get; set; }
        public DateTime InstallDate { get; set; }
        public Guid? InstalledByID { get; set; }
        public string Size { get; set; }
        public Guid? UnitOfMeasureID { get; set; }

        /// <summary>
        /// The location in the service site where the unit is installed
        /// </summary>
        public string Location { get; set; }
        public int ApproximateYear { get; set; }
        public string Note { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Not nullable, so a row that was never deleted still stores DateTime.MinValue here by
        /// default.
        /// </summary>
        public DateTime DeleteDate { get; set; }
        public Boolean IsPreviouslyLinked { get; set; }

        [OneToMany]
        public List<EquipmentWarranty> EquipmentWarranties { get; set; }
        [OneToMany]
        public List<ServiceAgreementEquipment> ServiceAgreementEquipments { get; set; }

    }
}
