/*
 * Keeps per-session state in memory: the current user, the work order and location ID strings.
 */
using FSMobileApp.Models;
using FSMobileApp.Models.Ticket;

namespace FSMobileApp.Services.Configuration
{
    public class ConfigurationService : IConfigurationService
    {
        #region ctor
        /// <summary>
        /// Starts with empty objects, an empty synced-ID string and a null unrestricted-ID string;
        /// the Previous values start null.
        /// </summary>
        public ConfigurationService()
        {
            UserInfo = new UserInfo();
            WorkOrder = new WorkOrder();
            SyncedLocationIDs = string.Empty;
            UnRestrictedLocationIds = null;
        }
        #endregion
        public UserInfo UserInfo { get; set; }
        public WorkOrder WorkOrder { get; set; }
        public string SyncedLocationIDs { get; set; }
        public string PreviousSyncedLocationIDs { get; set; }
        public string PreviousLocationID { get; set; }
        public string UnRestrictedLocationIds { get; set; }
        public void ResetConfiguration()
        {
            // After a reset both are null, which the services guard against with ?. when they read
            // the token.
            UserInfo = null;
            WorkOrder = null;
        }
    }
}
