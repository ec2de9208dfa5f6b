/*
 * Shared session state: the signed-in user, the current work order, location ID strings used in
 * syncing, and a reset. The background tasks treat a null UserInfo or Company as no session.
 */
using FSMobileApp.Models;
using FSMobileApp.Models.Ticket;

namespace FSMobileApp.Services.Configuration
{    
    public interface IConfigurationService
    {
        UserInfo UserInfo { get; set; }
        WorkOrder WorkOrder { get; set; }

        void ResetConfiguration();

        string SyncedLocationIDs { get; set; }

        string PreviousSyncedLocationIDs { get; set; }

        string PreviousLocationID { get; set; }

        string UnRestrictedLocationIds { get; set; }
    }
}
