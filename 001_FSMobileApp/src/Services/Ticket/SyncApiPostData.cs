/*
 * Holds a nullable company id and a last-sync time kept as text.
 */
using System;

namespace FSMobileApp.Services.Ticket
{
    public class SyncApiPostData
    {
        public Guid? CompanyId { get; set; }
        public string LastSyncDateTime { get; set; }
    }
}
