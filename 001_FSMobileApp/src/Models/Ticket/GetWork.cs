using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using System.Collections.Generic;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    /// <summary>
    /// Contract only required for Calendar View Estimate and Work ticket
    /// </summary>
    public class GetWork : BindableObject
    {
        /// <summary>
        /// Both lists start null. Nothing here creates them.
        /// </summary>
        public List<EvleLio.Entity.FS.Estimate.Estimate> Estimates { get; set; }
        public List<EvleLio.Entity.FS.WorkTicket> WorkOrders { get; set; }
    }
}
