/*
 * Plain equipment category record with nullable ID and company and a deletion flag and date; it
 * has no behavior or change notifications.
 */
using System;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class EquipmentCategory
    {
        public Guid? ID { get; set; }
        public Guid? CompanyID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime? DeleteDate { get; set; }
        public bool isdeleted { get; set; }
    }
}
