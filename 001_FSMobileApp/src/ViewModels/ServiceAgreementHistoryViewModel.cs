/*
 * Lists the history entries of a service agreement. For a chosen entry, it either shows the
 * entry's item details in a popup or fetches its document and opens it in the PDF viewer.
 * Initialize loads the entries for the agreement Guid through the injected
 * IServiceAgreementService. OpenRowActionPopup records the tapped entry, and SelectedRowAction
 * then acts on that stored entry according to the title of the picked action.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper.Configuration;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.ServiceAgreement;
using FSMobileApp.ViewModels.Base;
using EvleLio.Utils;
using EvleLio.Extension;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FSMobileApp.ViewModels
{
    public class ServiceAgreementHistoryViewModel : ViewModelBase
    {
        readonly IServiceAgreementService serviceAgreementService;
        /// <summary>
        /// Tap counters are 0 when idle and 1 while an action runs; a tap that finds 1 is ignored.
        /// </summary>
        int backTaps;
        int rowActionTaps;
        private IDownloader downloader;

        private ObservableCollection<ServiceAgreementHistory> serviceAgreementHistorys;

        public ObservableCollection<ServiceAgreementHistory> ServiceAgreementHistorys
        {
            get { return serviceAgreementHistorys; }
            set
            {
                serviceAgreementHistorys = value;
                var automationIndex = 0;
                // Numbers each entry's AutomationIndex from 0 in list order.
                serviceAgreementHistorys?.ForEach(x => x.AutomationIndex = automationIndex++);
                RaisePropertyChanged(() => ServiceAgreementHistorys);
            }
        }

        private ServiceAgreementHistory serviceAgreementHistory;

        public ServiceAgreementHistory ServiceAgreementHistory
        {
            get { return serviceAgreementHistory; }
            set
            {
                serviceAgreementHistory = value;
                RaisePropertyChanged(() => ServiceAgreementHistory);
            }
        }

        private bool itemDetailPopup;

        public bool ItemDetailPopup
        {
            get { return itemDetailPopup; }
            set
            {
                itemDetailPopup = value;
                RaisePropertyChanged(() => ItemDetailPopup);
            }
        }
        public ServiceAgreementHistoryViewModel(IServiceAgreementService serviceAgreement)
        {
            this.serviceAgreementService = serviceAgreement;
            downloader = DependencyService.Get<IDownloader>(DependencyFetchTarget.GlobalInstance);
        }

        public override async Task Initialize(object navigationData)
        {
            IsBusy = true;
            if (navigationData is Guid agreementID)
            {
                var serviceAgreementHistory = await this.serviceAgreementService.GetServiceAgreementHistory(agreementID);
                // With no entries, or when navigationData is not a Guid, ServiceAgreementHistorys
                // is left unchanged.
                if (serviceAgreementHistory?.Count > 0)
                {
                    ServiceAgreementHistorys = serviceAgreementHistory.ToObservableCollection();
                }
            }
            IsBusy = false;
        }

        // MARK:- BackPressed
        public ICommand BackPressed => new Command(() => { BackCustomerInfo(); });
        // MARK:- OpenPopUpCommand
        public ICommand OpenPopUpCommand => new Command<ServiceAgreementHistory>((Item) => { OpenRowActionPopup(Item); });
        // MARK:- SelectedActionCommand
        public ICommand SelectedActionCommand => new Command<RadioStaticList>(async (item) => { await SelectedRowAction(item); });

        public void BackCustomerInfo()
        {
            if (backTaps == 0)
                backTaps++;
            else
                return;
            LoggerService.ACTrackEvent(AppModules.JOB_SITE_IMAGE, "Back");

            // backTaps resets only after the pop finishes on the main thread, so repeat taps
            // during navigation are dropped.
            Device.BeginInvokeOnMainThread(async () => { await NavigationService.NavigateToPopAsync<ServiceAgreementHistoryViewModel>(); backTaps = 0; });
        }

        public void OpenRowActionPopup(ServiceAgreementHistory item)
        {
            if (item == null)
                return;
            ServiceAgreementHistory = item;
            // Toggles the row's action popup, so a second tap on the same row closes it.
            item.IsOpenPopup = !item.IsOpenPopup;
        }

        public async Task SelectedRowAction(RadioStaticList item)
        {
            if (rowActionTaps == 0)
                rowActionTaps++;
            else
                return;

            LoggerService.ACTrackEvent(AppModules.IMAGES_WEB_VIEW, "Open Full Image");
            // The stored entry must already be set by OpenRowActionPopup; its row popup is closed
            // before acting.
            ServiceAgreementHistory.IsOpenPopup = false;
            // The action is chosen by comparing the picked item's Title with the ItemDetails
            // resource text. That path opens the popup even offline; any other title fetches the
            // document.
            if (item.Title == AppResources.ItemDetails)
            {
                ItemDetailPopup = true;
            }
            else if (IsInternetAvailable)
            {
                IsBusy = true;
                // Fetches the document bytes by the entry's ID. Null bytes skip navigation but
                // still clear IsBusy.
                var documentBytes = await serviceAgreementService.GetServiceAgreementHistoryDocument(ServiceAgreementHistory.ID);
                if (documentBytes != null)
                {
                    // Wraps the bytes in a MemoryStream typed as Stream and passes it, with the
                    // entry's AgreementID, to PdfViewerViewModel.
                    var documentDTO = Tuple.Create(new System.IO.MemoryStream(documentBytes) as System.IO.Stream, ServiceAgreementHistory.AgreementID);
                    await NavigationService.NavigateToAsync<PdfViewerViewModel>(documentDTO);
                }
                IsBusy = false;
            }
            else
                await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
            // Reached on every path, including the offline alert, so the next action is accepted.
            rowActionTaps = 0;
        }

        async void Downloader_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            IsBusy = false;
            if (e.FileSaved)
            {
                // On Android the saved file opens through the platform file utility. Other
                // platforms show it in ImageWebViewModel with the entry's AgreementID and then
                // unsubscribe.
                if (Device.RuntimePlatform == Device.Android)
                {
                    DependencyService.Get<IFileUtility>(DependencyFetchTarget.GlobalInstance).OpenDocument(e.FilePath);
                }
                else
                {
                    var documentDTO = Tuple.Create(e?.FilePath, ServiceAgreementHistory?.AgreementID);
                    await NavigationService.NavigateToAsync<ImageWebViewModel>(documentDTO);
                    downloader.OnFileDownloaded -= Downloader_OnFileDownloaded;
                }
            }
            else
                await DialogService.ShowAlertAsync("", "Error while saving the file", "Close");
        }

        public void RemoveDownloader()
        {
            downloader = null;
        }
    }
}
