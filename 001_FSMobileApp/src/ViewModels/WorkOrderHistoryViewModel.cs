/*
 * Shows the work order history for a record and lets the user preview a past work order's invoice
 * as a PDF. Initialize loads the history for the first Guid of its navigation tuple, drops the
 * entry whose Id equals the second Guid, and publishes the rest newest first. OpenRowActionPopup
 * records which row's popup is open, and SelectedRowAction later fetches the invoice bytes for
 * that recorded row and opens the PDF viewer. Integer tap counters make the back, invoice and
 * download handlers ignore a repeat call until the counter is reset; a download callback opens the
 * saved file natively on Android and in an in-app viewer elsewhere.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.WorkTicket;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using EvleLio.Extension;

namespace FSMobileApp.ViewModels
{
    public class WorkOrderHistoryViewModel : Base.ViewModelBase
    {
        #region Private properties
        /// <summary>
        /// Shared by BackToCustomerInformation and ShowInvoice: while it is 1, either method
        /// returns at once.
        /// </summary>
        private int backTaps;
        /// <summary>
        /// Guards SelectedRowAction; reset on the offline path and after the invoice step, so a new
        /// selection is accepted only after the previous one ends.
        /// </summary>
        private int rowActionTaps;
        /// <summary>
        /// Id of the work order the history was opened from; Initialize removes it from the list.
        /// </summary>
        Guid TicketID;
        /// <summary>
        /// Guards the non-Android branch of Downloader_OnFileDownloaded until its navigation
        /// completes.
        /// </summary>
        private int downloadTaps = 0;
        private readonly IWorkTicketService workTicketService;
        private readonly IConfigurationService configurationService;
        private ObservableCollection<WorkOrderHistoryItem> workOrderHistoryItems;
        private WorkOrderHistoryItem workOrderHistoryItem;
        #endregion

        #region Bindable properties
        /// <summary>
        /// IDownloader
        /// </summary>
        public IDownloader downloader;

        /// <summary>
        /// Gets the donePressed command.
        /// </summary>
        /// <value>The donePressed command.</value>
        public ICommand DonePressed
        {
            // Each read builds a new Command instance; the same holds for the other command
            // properties.
            get
            {
                return new Command(() => BackToCustomerInformation());
            }
        }

        /// <summary>
        /// Gets the OpenPopUp command.
        /// </summary>
        /// <value>The OpenPopUp command.</value>
        public ICommand OpenPopUpCommand
        {
            get
            {
                return new Command<WorkOrderHistoryItem>(Item => OpenRowActionPopup(Item));
            }
        }

        /// <summary>
        /// Gets the SelectedAction command.
        /// </summary>
        /// <value>The SelectedAction command.</value>
        public ICommand SelectedActionCommand
        {
            get
            {
                return new Command<RadioStaticList>((item) => SelectedRowAction(item));
            }
        }

        public ICommand ShowInvoiceCommand
        {
            get
            {
                return new Command(() => ShowInvoice());
            }
        }

        public ObservableCollection<WorkOrderHistoryItem> WorkOrderHistoryItems
        {
            get => workOrderHistoryItems;
            set
            {
                workOrderHistoryItems = value;
                // Numbers items 0, 1, 2 and so on in collection order, so after Initialize the
                // most recent item gets 0; items added to the collection later are not numbered,
                // and a null value skips numbering but still raises the change.
                int automationIndex = 0;
                workOrderHistoryItems?.ForEach(x => x.AutomationIndex = automationIndex++);
                RaisePropertyChanged(() => WorkOrderHistoryItems);
            }
        }
        public WorkOrderHistoryItem WorkOrderHistoryItem
        {
            get => workOrderHistoryItem; set
            {
                workOrderHistoryItem = value;
                RaisePropertyChanged(() => WorkOrderHistoryItem);
            }
        }
        #endregion

        #region Constructor
        public WorkOrderHistoryViewModel(IWorkTicketService workTicketService, IConfigurationService configurationService)
        {
            this.workTicketService = workTicketService;
            this.configurationService = configurationService;
            downloader = DependencyService.Get<IDownloader>();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Initialize this instance.
        /// </summary>
        /// <returns>The initialize.</returns>
        public override async Task Initialize(object navigationData)
        {
            IsBusy = true;
            // Item1 selects whose history is loaded and Item2 is the current work order; any other
            // navigation data leaves the list unset.
            if (navigationData is Tuple<Guid, Guid> parameters)
            {
                TicketID = parameters.Item2;
                var workOrderHistoryList = await workTicketService.GetWorkOrderHistory(parameters.Item1, configurationService.UserInfo.Company.ID, true);
                // A null or empty result leaves WorkOrderHistoryItems as it was.
                if (workOrderHistoryList?.Count > 0)
                {
                    workOrderHistoryList = workOrderHistoryList.Where(x => x.Id != TicketID).ToList();
                    // Negating Ticks sorts descending: completed dates with Ticks 300 and 100 get
                    // keys -300 and -100, so the 300 item comes first; Distinct then drops items
                    // that compare equal to an earlier one.
                    WorkOrderHistoryItems = workOrderHistoryList.OrderBy(d => -d.CompletedDate.Ticks).Distinct().ToObservableCollection();
                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// Backs to customer information.
        /// </summary>
        public void BackToCustomerInformation()
        {
            // Ignored while IsBusy is set by Initialize or an invoice load.
            if (IsBusy) return;

            if (backTaps == 0)
            {
                backTaps = backTaps + 1;
            }
            else
            {
                return;
            }

            LoggerService.ACTrackEvent(WORK_ORDER_HISTORY, "Back", null);
            RemoveDownloader();
            // Navigation is queued to the main thread and not awaited, so backTaps returns to 0 as
            // soon as the work is queued.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.NavigateToPopAsync<EquipmentsViewModel>();
            });

            backTaps = 0;
        }

        /// <summary>
        /// Unlike BackToCustomerInformation, this skips the IsBusy check, the tracking event and
        /// RemoveDownloader, but pops to the same view model and shares backTaps.
        /// </summary>
        public void ShowInvoice()
        {
            if (backTaps == 0)
            {
                backTaps = backTaps + 1;
            }
            else
            {
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.NavigateToPopAsync<EquipmentsViewModel>();
            });

            backTaps = 0;
        }

        public void OpenRowActionPopup(WorkOrderHistoryItem item)
        {
            if (item == null) return;
            // Remembered so SelectedRowAction knows which row's invoice to load; a second tap on
            // the same row closes its popup again.
            WorkOrderHistoryItem = item;
            item.IsOpenPopup = !item.IsOpenPopup;
        }

        /// <summary>
        /// The RadioStaticList argument is not read; the action applies to the row last passed to
        /// OpenRowActionPopup, which must have run first or the field is null.
        /// </summary>
        public async Task SelectedRowAction(RadioStaticList item)
        {
            if (rowActionTaps == 0)
            {
                rowActionTaps = rowActionTaps + 1;
            }
            else
            {
                return;
            }

            LoggerService.ACTrackEvent(WORK_ORDER_HISTORY, "Preview Invoice", null);
            // Closed before the connectivity check, so the popup also closes on the offline path.
            workOrderHistoryItem.IsOpenPopup = false;

            if (!IsInternetAvailable)
            {
                await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
                rowActionTaps = 0;
                return;
            }

            IsBusy = true;
            // These locals shadow the injected field and the inherited NavigationService for the
            // rest of this method.
            var workTicketService = ViewModelLocator.Resolve<IWorkTicketService>();
            var NavigationService = ViewModelLocator.Resolve<Services.Navigation.INavigationService>();
            byte[] ticketData = await workTicketService.GetWorkOrderInvoice(workOrderHistoryItem.Id);
            // A null result opens nothing and only clears IsBusy; otherwise the bytes go in a
            // MemoryStream, paired with the ticket number for PdfViewerViewModel.
            if (ticketData != null)
            {
                var result = Tuple.Create<Stream, string>(new MemoryStream(ticketData), workOrderHistoryItem.WorkTicketNo);
                await NavigationService.NavigateToAsync<PdfViewerViewModel>(result);
            }
            IsBusy = false;
            rowActionTaps = 0;
        }

        /// <summary>
        /// Remove the downloader.
        /// </summary>
        public void RemoveDownloader()
        {
            downloader = null;
        }

        // On File Downloaded method
        public async void Downloader_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            // Cleared first because the event fires whether or not the file was saved.
            IsBusy = false;
            if (e.FileSaved)
            {
                // Android opens the file directly, with no tap guard and without unsubscribing.
                if (Device.RuntimePlatform == "Android")
                {
                    DependencyService.Get<IFileUtility>().OpenDocument(e?.FilePath);
                }
                else
                {
                    if (downloadTaps == 0)
                    {
                        downloadTaps = downloadTaps + 1;
                    }
                    else
                    {
                        return;
                    }

                    var filePath = Tuple.Create<String, String>(e?.FilePath, WorkOrderHistoryItem?.WorkTicketNo);
                    await NavigationService.NavigateToAsync<ImageWebViewModel>(filePath);
                    // Unsubscribes only after the viewer navigation finishes; a second event
                    // arriving meanwhile is dropped by downloadTaps.
                    downloader.OnFileDownloaded -= Downloader_OnFileDownloaded;
                    downloadTaps = 0;
                }
            }
            else
            {
                await DialogService.ShowAlertAsync("", "Error while saving the file", "Close");
            }
        }
    }
    #endregion
}
