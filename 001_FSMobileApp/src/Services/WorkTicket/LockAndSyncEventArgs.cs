using System;

namespace FSMobileApp.Services.WorkTicket
{
    /// <summary>
    /// Sent when an offline work ticket has had its totals worked out and saved locally during
    /// sync, just before it goes to the server.
    /// </summary>
    public class LockAndSyncEventArgs : EventArgs
    {
        public LockAndSyncEventArgs(EvleLio.Entity.FS.WorkTicket workTicket, Guid? userID, bool isWorkOrder = false)
        {
            WorkTicket = workTicket;
            UserID = userID;
            IsWorkOrder = isWorkOrder;
        }

        /// <summary>
        /// The ticket the event is about. It can be null when the ticket could not be read back.
        /// </summary>
        public EvleLio.Entity.FS.WorkTicket WorkTicket { get; }

        /// <summary>
        /// The signed-in user, or null when nobody is signed in.
        /// </summary>
        public Guid? UserID { get; }

        /// <summary>
        /// True when raised for the work order as calculated, false for the ticket as read back
        /// from the local store.
        /// </summary>
        public bool IsWorkOrder { get; }
    }
}
