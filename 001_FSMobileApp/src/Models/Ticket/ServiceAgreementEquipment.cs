/*
 * Links a service agreement to a piece of equipment by nullable IDs, with a soft-delete flag and
 * date.
 */
using System;

namespace FSMobileApp.Models.Ticket
{
    public class ServiceAgreementEquipment
    {
        public Guid? ID { get; set; }
        public Guid? ServiceAgreementID { get; set; }
        public Guid? EquipmentID { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime? DeleteDate { get; set; }
    }
}
