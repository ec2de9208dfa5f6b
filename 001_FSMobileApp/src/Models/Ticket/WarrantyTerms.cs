/*
 * Holds a warranty's terms text, with its company, tracker and work order identifiers kept as
 * strings.
 */
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class WarrantyTerms : BindableObject
    {
        public string CompanyID { get; set; }
        public string Content { get; set; }
        public string WarrantyTrackerID { get; set; }
        public string WorkOrderID { get; set; }
    }
}
