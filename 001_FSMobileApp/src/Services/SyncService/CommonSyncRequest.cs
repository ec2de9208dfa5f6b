using System;

namespace FSMobileApp.Services.SyncService
{
    /// <summary>
    /// Sync request fields shared by several entities. invLocIds is one string, not a Guid.
    /// </summary>
    public class CommonSyncRequest
    {
        public Guid CompanyId { get; set; }

        public DateTime LastSyncDateTime { get; set; }

        public int PageSize { get; set; }

        public int Page { get; set; }

        public string invLocIds { get; set; }

        public bool hierarchical { get; set; }
        public Guid userId { get; set; }

        /// <summary>
        /// True for material item requests, false for service and alias requests.
        /// </summary>
        public bool isMaterial { get; set; }
    }
}
