/*
 * SQLite row keyed by AppName, so each app name has at most one row holding its session id, active
 * flag and timestamps.
 */
using System;
using SQLite;

namespace EvleLio.Entity.Common
{
    public class ActiveSession
    {
        public Guid? ID { get; set; }

        /// <summary>
        /// AppName, not ID, is the primary key, so ID may be null.
        /// </summary>
        [PrimaryKey, NotNull]
        public string AppName { get; set; }
        public bool? IsActive { get; set; }
        public string SessionId { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? ModifieDate { get; set; }
    }
}
