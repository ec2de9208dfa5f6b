/*
 * Maps a link between a TicketItem and job-site equipment to a SQLite table keyed by an
 * auto-incremented integer, with a separate optional Guid ID.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace EvleLio.Entity.FS
{
    public class ItemLinkedEquipment
    {
        [PrimaryKey, AutoIncrement]
        public int EntityID { get; set; }
        public Guid? ID { get; set; }
        public Guid? JobSiteEquipmentID { get; set; }
        [ForeignKey(typeof(TicketItem))]
        public Guid WorkticketPriceBookItemID { get; set; }


    }
}
