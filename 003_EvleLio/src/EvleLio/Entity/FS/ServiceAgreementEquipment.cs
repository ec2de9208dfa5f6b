/*
 * Link row that joins one ServiceAgreement to one Equipment, both required, with IsDeleted and a
 * non-nullable DeleteDate kept on the link.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    public class ServiceAgreementEquipment
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        [ForeignKey(typeof(ServiceAgreement)), NotNull]
        public Guid ServiceAgreementID { get; set; }

        [ForeignKey(typeof(Equipment)), NotNull]
        public Guid EquipmentID { get; set; }

        public bool IsDeleted { get; set; }

        public DateTime DeleteDate { get; set; }
    }
}
