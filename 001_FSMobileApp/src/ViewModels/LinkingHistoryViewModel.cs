/*
 * Shows the linked history of one piece of equipment. Initialize loads the items for the equipment
 * passed as navigation data, numbers them and sorts them newest first. Tapping a row toggles its
 * action popup and makes it the current item. Choosing an action then either shows the item detail
 * popup or fetches the work order invoice and opens it in a PDF viewer. Tap counters keep the
 * back, row action and download paths from running again while one is in progress.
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
using FSMobileApp.Services.Equipments;
using FSMobileApp.Services.WorkTicket;
using FSMobileApp.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using EvleLio.Extension;

namespace FSMobileApp.ViewModels
{
    public class LinkingHistoryViewModel : ViewModelBase
    {
        #region Private Properties

        /// <summary>
        /// Each counter works as a re-entry guard: its path runs only when the counter is zero,
        /// sets it to one, and sets it back to zero when done.
        /// </summary>
        int backTaps = 0, rowActionTaps = 0, downloadTaps = 0;
        private readonly IWorkTicketService workTicketService;
        private readonly IEquipmentService equipmentService;
        private IDownloader downloader;

        private ObservableCollection<EquipmentLinkedItem> equipmentLinkedItems;
        /// <summary>
        /// Setting the collection also refreshes ItemsCount, which becomes 0 when the collection is
        /// null.
        /// </summary>
        public ObservableCollection<EquipmentLinkedItem> EquipmentLinkedItems { get => equipmentLinkedItems; set { equipmentLinkedItems = value; ItemsCount = equipmentLinkedItems?.Count ?? 0; RaisePropertyChanged(() => EquipmentLinkedItems); }  }

        private int itemsCount;
        public int ItemsCount { get => itemsCount; set { itemsCount = value; RaisePropertyChanged(() => ItemsCount); } }

        private string modelNumber;
        public string ModelNumber { get => modelNumber; set { modelNumber = value; RaisePropertyChanged(() => ModelNumber); } }

        private string manufacturerName;
        public string ManufacturerName { get => manufacturerName; set { manufacturerName = value; RaisePropertyChanged(() => ManufacturerName); } }

        private bool itemDetailPopup;
        public bool ItemDetailPopup { get => itemDetailPopup; set { itemDetailPopup = value; RaisePropertyChanged(() => ItemDetailPopup); } }

        private EquipmentLinkedItem equipmentLinked;
        public EquipmentLinkedItem EquipmentLinked { get => equipmentLinked; set { equipmentLinked = value; RaisePropertyChanged(() => EquipmentLinked); } }
        #endregion

        #region Commands
        /// <summary>
        /// Each command property builds a new Command instance every time it is read.
        /// </summary>
        public ICommand DonePressed => new Command(() =>
        {
            BackToEquipmentsView();
        });
        public ICommand OpenPopUpCommand => new Command<EquipmentLinkedItem>((Item) =>
        {
            OpenRowActionPopup(Item);
        });
        public ICommand SelectedActionCommand => new Command<RadioStaticList>(async (item) =>
        {
            await SelectedRowAction(item);
        });
        #endregion

        #region MyRegion
        public LinkingHistoryViewModel(IEquipmentService equipmentService, IWorkTicketService workService)
        {
            this.workTicketService = workService;
            this.equipmentService = equipmentService;
            // The downloader is resolved through the Xamarin.Forms DependencyService, and
            // RemoveDownloader later sets it to null.
            downloader = DependencyService.Get<IDownloader>();
        }
        #endregion

        #region Methods

        public async override Task Initialize(object navigationData)
        {
            IsBusy = true;
            if (navigationData is Equipment equipment)
            {
                ManufacturerName = equipment.ManufacturerName;
                ModelNumber = equipment.ModelNumber;
                var linkedItems = await equipmentService.GetEquipmentsLinkedHistory(equipment.ID);
                // A null or empty result leaves EquipmentLinkedItems unchanged, so ItemsCount
                // keeps its earlier value, which is 0 on the first load.
                if (linkedItems?.Count > 0)
                {
                    // Numbering happens before sorting, so indexes follow the service's order:
                    // items returned as A, B, C get 0, 1, 2 even if they are shown as C, A, B.
                    var automationIndex = 0;
                    linkedItems.ForEach(x => x.AutomationIndex = automationIndex++);
                    // Sorting by the negated ticks gives the newest completion date first.
                    // Distinct then drops repeats according to the item type's equality.
                    EquipmentLinkedItems = linkedItems.OrderBy(d => -d.CompletedDate.Ticks).Distinct().ToObservableCollection();
                }
            }
            IsBusy = false;
        }
        public void BackToEquipmentsView()
        {
            // The counter is reset at the end of this synchronous method, right after the pop is
            // queued on the main thread, so it only blocks a call that arrives before that reset.
            if (backTaps == 0)
            {
                backTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(LINKING_HISTORY, "Back");
            RemoveDownloader();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.NavigateToPopAsync<EquipmentsViewModel>();
            });
            backTaps = 0;
        }
        public void OpenRowActionPopup(EquipmentLinkedItem item)
        {
            if (item == null)
                return;
            EquipmentLinked = item;
            // The popup flag flips on each tap, so a second tap on the same row closes the popup.
            // EquipmentLinked always holds the row tapped last.
            item.IsOpenPopup = !item.IsOpenPopup;
        }
        public async Task SelectedRowAction(RadioStaticList item)
        {
            if (rowActionTaps == 0)
            {
                rowActionTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(LINKING_HISTORY, "Preview Invoice");
            // EquipmentLinked must already be set by OpenRowActionPopup before an action is
            // chosen.
            EquipmentLinked.IsOpenPopup = false;
            // Any title other than ItemDetails is handled as an invoice preview.
            if (item.Title == AppResources.ItemDetails)
            {
                ItemDetailPopup = true;
            }
            else
            {
                if (IsInternetAvailable)
                {
                    IsBusy = true;
                    try
                    {
                        var doc = await workTicketService.GetWorkOrderInvoice(EquipmentLinked.WorkTicketID);
                        if (doc != null)
                        {
                            // The invoice bytes are wrapped in a MemoryStream and paired with the
                            // work ticket number as navigation data. A null document opens
                            // nothing.
                            Tuple<Stream, string> data = Tuple.Create(new MemoryStream(doc) as Stream, EquipmentLinked.WorkTicketNo);
                            await NavigationService.NavigateToAsync<PdfViewerViewModel>(data);
                        }
                    }
                    finally
                    {
                        IsBusy = false;
                        // The finally block clears the guard even when the invoice call throws.
                        // The reset after the if/else covers the detail and offline branches.
                        rowActionTaps = 0;
                    }
                }
                else
                {
                    await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
                }
            }
            rowActionTaps = 0;
        }
        #endregion

        #region Helpers
        public void RemoveDownloader()
        {
            downloader = null;
        }
        /// <summary>
        /// Handles a finished download and clears IsBusy first. On Android the saved file opens
        /// through IFileUtility. Other platforms navigate to ImageWebViewModel with the path and
        /// ticket number, guarded by downloadTaps.
        /// </summary>
        private async void Downloader_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            IsBusy = false;
            if (e.FileSaved)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    DependencyService.Get<IFileUtility>().OpenDocument(e?.FilePath);
                }
                else
                {
                    if (downloadTaps == 0)
                    {
                        downloadTaps++;
                    }
                    else
                    {
                        return;
                    }
                    Tuple<string, string> data = Tuple.Create(e?.FilePath, EquipmentLinked.WorkTicketNo);
                    await NavigationService.NavigateToAsync<ImageWebViewModel>(data);
                    // The handler detaches itself after the navigation, so later download events
                    // no longer reach it.
                    downloader.OnFileDownloaded -= Downloader_OnFileDownloaded;
                    downloadTaps = 0;
                }
            }
            else
            {
                // The download did not save a file, so an alert is shown instead.
                await DialogService.ShowAlertAsync("", "Error while saving the file", "Close");
            }
        }
        #endregion
    }
}
