/*
 * Bindable warranty record for one piece of equipment. The constructor stamps InstallDate with the
 * current UTC time, while the non-nullable ExpirationDate stays DateTime.MinValue until set.
 */
using System;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
   public class EquipmentWarranty:BindableObject
    {
        public EquipmentWarranty()
        {
            InstallDate = DateTime.UtcNow;
        }
        public Guid? ID { get; set; }
        public DateTime InstallDate { get; set; }
        public Guid? EquipmentID { get; set; }
        public Guid? WarrantyTypeID { get; set; }
        public DateTime ExpirationDate { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? ModifyDate { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime? DeleteDate { get; set; }
    }
}
