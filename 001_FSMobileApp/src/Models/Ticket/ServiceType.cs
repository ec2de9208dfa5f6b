/*
 * A plain name and description pair with no change notifications.
 */
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class ServiceType
    {
        #region Public Properties
        public string Name { get; set; }
        public string Description { get; set; }
        #endregion
    }
}
