/*
 * Carries one piece of equipment between screens and storage: nullable Guid links to its job site,
 * price book, manufacturer, category, installer and unit of measure, free-text fields, and the
 * warranty and service-agreement entity lists attached to it.
 */
using System;
using System.Collections.Generic;
using EvleLio.Entity.FS;

namespace EvleLio.Models
{
    public class EquipmentModel
    {
        public Guid? ID { get; set; }
        public bool IsActive { get; set; }
        public Guid? JobSiteID { get; set; }
        public Guid? PriceBookID { get; set; }
        public Guid? ManufacturerID { get; set; }
        public string ModelNumber { get; set; }
        public string SerialNumber { get; set; }
        public Guid? CategoryID { get; set; }
        /// <summary>
        /// InstallDate and DeleteDate are not nullable, so an unset value reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime InstallDate { get; set; }
        public Guid? InstalledByID { get; set; }
        public string Size { get; set; }
        public Guid? UnitOfMeasureID { get; set; }
        public string Location { get; set; }
        public int ApproximateYear { get; set; }
        public string Note { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime DeleteDate { get; set; }
        public List<EquipmentWarranty> EquipmentWarranties { get; set; }
        public IList<ServiceAgreementEquipment> ServiceAgreementEquipments { get; set; }
        public string ManufacturerName { get; set; }
        public string EquipmentCategoryType { get; set; }
        public bool IsPreviouslyLinked { get; set; }
    }
}
