/*
 * Stored in table FS_Setting: one row per Guid ID, with a sync type and the last sync time.
 */
using System;
using SQLite;

namespace EvleLio.Entity.Common
{
    [Table("FS_Setting")]
    public class Setting
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public int SyncType { get; set; }
        public DateTime LastSyncDate { get; set; }
    }
}
