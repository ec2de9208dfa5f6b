/*
 * Describes a warranty type whose duration is a value plus a duration type, along with a lifetime
 * flag.
 */
using System;

namespace EvleLio.Models
{
    public class WarrantyTypeModel
    {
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
        public string DurationType { get; set; }     
        public string DurationCode { get; set; }        
        /// <summary>
        /// Read-only alias for ID, so code that expects WarrantyTypeID gets the same Guid.
        /// </summary>
        public Guid WarrantyTypeID { get { return this.ID; } }
    }
}
