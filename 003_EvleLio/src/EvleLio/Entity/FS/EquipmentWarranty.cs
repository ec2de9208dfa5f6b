/*
 * Maps a warranty on one Equipment row to a SQLite table keyed by Guid.
 * Equipment.EquipmentWarranties collects its rows through the required EquipmentID foreign key.
 */
using SQLite;
using System;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    public class EquipmentWarranty
    {
        
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public DateTime InstallDate { get; set; }

        [ForeignKey(typeof(Equipment)), NotNull]
        public Guid EquipmentID { get; set; }
        public Guid WarrantyTypeID { get; set; }
        public DateTime ExpirationDate { get; set; }

       
        /// <summary>
        /// Nullable, unlike InstallDate and ExpirationDate, so a row may lack these timestamps.
        /// </summary>
        public DateTime? CreateDate { get; set; }
        
        public DateTime? ModifyDate { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime? DeleteDate { get; set; }
    }
}
