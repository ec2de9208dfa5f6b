/*
 * Holds a named promised time window and builds a readable range from its optional start and end
 * times.
 */
using System;
namespace FSMobileApp.Models.Ticket
{
    public class PromisedTime
    {
        public PromisedTime()
        {

        }
        #region Public Properties
        public Guid ID { get; set; }
        public string PromisedName { get; set; }
        public DateTime? PromisedStartTime { get; set; }
        public DateTime? PromisedEndTime { get; set; }
        public string TimeText
        {
            // Each end is formatted as hour, two-digit minutes and the AM/PM designator, or shows
            // "--" when null. A 9:05 AM start with no end gives "9:05AM to --".
            get { return (!string.IsNullOrEmpty(PromisedStartTime?.ToString("h:mmtt")) ? PromisedStartTime?.ToString("h:mmtt") : "--") + " to " + (!string.IsNullOrEmpty(PromisedEndTime?.ToString("h:mmtt")) ? PromisedEndTime?.ToString("h:mmtt") : "--"); }
        }
        #endregion
    }
}
