/*
 * Groups a ticket's picked files and its saved attachments as two observable collections. The
 * setters call RaisePropertyChanged with a lambda that selects the property, so replacing a whole
 * collection notifies bound views. Adding or removing items is signaled by the
 * ObservableCollection itself.
 */
using FSMobileApp.ViewModels.Base;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class TicketAttachment : ExtendedBindableObject
    {
        ObservableCollection<FileData> files;
        public ObservableCollection<FileData> AttachmentFiles
        {
            get { return files; }
            set
            {
                files = value;
                RaisePropertyChanged(() => AttachmentFiles);
            }
        }
        ObservableCollection<FSMobileApp.Models.Ticket.Attachment> attachments;
        public ObservableCollection<FSMobileApp.Models.Ticket.Attachment> Attachments
        {
            get { return attachments; }
            set
            {
                attachments = value;
                RaisePropertyChanged(() => Attachments);
            }
        }

        /// <summary>
        /// Excluded from JSON, so it keeps whatever value the client sets.
        /// </summary>
        [JsonIgnore]
        public int AutomationIndex { get; set; }
    }
}
