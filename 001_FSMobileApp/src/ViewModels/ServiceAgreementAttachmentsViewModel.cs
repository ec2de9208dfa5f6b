/*
 * Shows a job site's service agreement attachments as a list and opens the one the user picks.
 * Images open in an in-page carousel popup; other files are downloaded and opened on Android, or
 * shown in a web view on other platforms. Initialize loads the attachments for the Guid it is
 * given and builds a second, image-only collection for the carousel. OpenRowActionPopup records
 * the tapped attachment, and SelectedRowAction then calls OpenFullDocument on it. Position and the
 * two swipe-button flags are shared by OpenFullDocument and the slide methods, and tap counters
 * drop repeat taps while an action runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.JobSite;
using FSMobileApp.ViewModels.Base;
using EvleLio.Utils;
using EvleLio.Extension;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FSMobileApp.ViewModels
{
    public class ServiceAgreementAttachmentsViewModel : ViewModelBase
    {
        /// <summary>
        /// Each tap counter is 0 when idle and 1 while its action runs; a tap that finds it at 1
        /// returns at once.
        /// </summary>
        int backTaps;
        int rowActionTaps;
        int prevTaps;
        int nextTaps;
        readonly IJobSiteService jobSiteService;
        /// <summary>
        /// Taken from the global dependency service. RemoveDownloader sets it to null, which makes
        /// Downloader_OnFileDownloaded skip opening the file.
        /// </summary>
        IDownloader downloader;

        private ObservableCollection<ServiceAgreementAttachment> serviceAgreementAttachments;

        public ObservableCollection<ServiceAgreementAttachment> ServiceAgreementAttachments
        {
            get { return serviceAgreementAttachments; }
            set
            {
                serviceAgreementAttachments = value;
                // Keeps ItemsCount in step with the list (0 when null) and numbers each
                // attachment's AutomationIndex from 0 in list order before notifying.
                ItemsCount = serviceAgreementAttachments?.Count ?? 0;
                var automationIndex = 0;
                serviceAgreementAttachments?.ForEach(x => x.AutomationIndex = automationIndex++);
                RaisePropertyChanged(() => ServiceAgreementAttachments);
            }
        }

        private int? itemsCount;

        public int? ItemsCount
        {
            get { return itemsCount; }
            set
            {
                itemsCount = value;
                RaisePropertyChanged(() => ItemsCount);
            }
        }

        private ObservableCollection<ServiceAgreementAttachment> attachmentsForCarousel;
        public ObservableCollection<ServiceAgreementAttachment> AttachmentsForCarousel
        {
            get { return attachmentsForCarousel; }
            set
            {
                attachmentsForCarousel = value;
                var carouselIndex = 0;
                // The carousel gets its own 0-based AutomationIndex numbering, in carousel order.
                attachmentsForCarousel?.ForEach(x => x.AutomationIndex = carouselIndex++);
                RaisePropertyChanged(() => AttachmentsForCarousel);
            }
        }

        /// <summary>
        /// Starts true; NextImageSlide turns it off for 300 ms around each forward slide.
        /// </summary>
        bool swipeEnabled = true;
        public bool IsSwipeEnabled
        {
            get => swipeEnabled;
            set
            {
                swipeEnabled = value;
                RaisePropertyChanged(() => IsSwipeEnabled);
            }
        }

        /// <summary>
        /// Index into AttachmentsForCarousel of the image shown in the popup.
        /// </summary>
        int position;
        public int Position
        {
            get
            {
                return position;
            }
            set
            {
                // Notifies only when the value actually changes.
                if (value != position)
                {
                    position = value;
                    RaisePropertyChanged(() => Position);
                }
            }
        }

        bool isLeftSwipeButtonShow;
        public bool IsLeftSwipeButtonShow
        {
            get => isLeftSwipeButtonShow;
            set
            {
                isLeftSwipeButtonShow = value;
                RaisePropertyChanged(() => IsLeftSwipeButtonShow);
            }
        }

        bool isRightSwipeButtonShow;
        public bool IsRightSwipeButtonShow
        {
            get => isRightSwipeButtonShow;
            set
            {
                isRightSwipeButtonShow = value;
                RaisePropertyChanged(() => IsRightSwipeButtonShow);
            }
        }

        bool isNoRecords;
        public bool IsNoRecords
        {
            get => isNoRecords;
            set
            {
                isNoRecords = value;
                // Setting IsNoRecords also sets ShowList to its opposite.
                ShowList = !isNoRecords;
                RaisePropertyChanged(() => IsNoRecords);
            }
        }

        bool showList;
        public bool ShowList
        {
            get => showList;
            set
            {
                showList = value;
                RaisePropertyChanged(() => ShowList);
            }
        }

        private ServiceAgreementAttachment serviceAgreementAttachment;

        public ServiceAgreementAttachment ServiceAgreementAttachment
        {
            get { return serviceAgreementAttachment; }
            set
            {
                serviceAgreementAttachment = value;
                RaisePropertyChanged(() => ServiceAgreementAttachment);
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
        public ServiceAgreementAttachmentsViewModel(IJobSiteService jobSiteService)
        {
            this.jobSiteService = jobSiteService;
            // The global instance is shared, so OpenFullDocument removes and re-adds its handler
            // before each download.
            downloader = DependencyService.Get<IDownloader>(DependencyFetchTarget.GlobalInstance);
        }

        public override async Task Initialize(object navigationData)
        {
            IsBusy = true;
            // Resets the back and row-action guards on each load; the slide counters are not
            // touched.
            backTaps = rowActionTaps = 0;
            if (navigationData is Guid jobSiteID)
            {
                var serviceAgreementAttachments = await DataManager.Instance.ServiceAgreementAttachmentService.GetServiceAgreementAttachments(jobSiteID);
                var attachments = serviceAgreementAttachments?.ToAutoMap<List<ServiceAgreementAttachment>>();

                // With no attachments, or when navigationData is not a Guid, both collections are
                // left as they were, and IsNoRecords depends only on whether
                // ServiceAgreementAttachments is still null.
                if (attachments?.Count() > 0)
                {
                    ServiceAgreementAttachments = attachments?.ToObservableCollection();
                    // Only attachments whose FileName passes CheckImageExtension go to the
                    // carousel, so carousel positions differ from list positions. For example, in
                    // [a.pdf, b.jpg, c.png], b.jpg is list item 1 but carousel position 0.
                    AttachmentsForCarousel = ServiceAgreementAttachments.Where(x => CheckImageExtension(x.FileName)).ToObservableCollection();
                }
            }
            IsNoRecords = ServiceAgreementAttachments == null;
            IsBusy = false;
        }
        public ICommand BackPressed => new Command(() => { BackCustomerInfo(); });
        public ICommand ClosePopUpCommand => new Command(() => { CloseSAPopup(); });
        public ICommand OpenPopUpCommand => new Command<ServiceAgreementAttachment>((Item) => { OpenRowActionPopup(Item); });
        public ICommand SelectedActionCommand => new Command<RadioStaticList>(async (item) => { await SelectedRowAction(item); });

        public ICommand SwipeLeftCommand => new Command(() => { PreviousImageSlide(); });
        public ICommand SwipeRightCommand => new Command(() => { NextImageSlide(); });

        public void BackCustomerInfo()
        {
            if (backTaps == 0)
                backTaps++;
            else
                return;
            LoggerService.ACTrackEvent(AppModules.JOB_SITE_IMAGE, "Back");

            // Clearing the downloader first means a download still running when the user leaves
            // will not open its file afterwards.
            RemoveDownloader();
            Device.BeginInvokeOnMainThread(async () => { await NavigationService.NavigateToPopAsync<CustomerInfoViewModel>(); });
            // The counter is reset as soon as the navigation is queued, not when it finishes.
            backTaps = 0;
        }

        void CloseSAPopup()
        {
            ItemDetailPopup = false;
            // Tells the view through MessagingCenter, under the same key used when opening, that
            // the popup is now closed (false).
            MessagingCenter.Send<ServiceAgreementAttachmentsViewModel, bool>(this, "RadSlidePickerDailog", ItemDetailPopup);
        }

        public void OpenRowActionPopup(ServiceAgreementAttachment item)
        {
            if (item == null)
                return;
            ServiceAgreementAttachment = item;
            // Toggles the row's action popup, so a second tap on the same row closes it. The
            // stored item is what SelectedRowAction and OpenFullDocument act on.
            item.IsOpenPopup = !item.IsOpenPopup;
        }
        public async Task SelectedRowAction(RadioStaticList item)
        {
            if (rowActionTaps == 0)
                rowActionTaps++;
            else
                return;

            LoggerService.ACTrackEvent(AppModules.IMAGES_WEB_VIEW, "Open Full Image");
            // The stored attachment must already be set by OpenRowActionPopup. Its row popup is
            // closed first, and the document opens only when online; otherwise an offline alert is
            // shown.
            ServiceAgreementAttachment.IsOpenPopup = false;

            if (IsInternetAvailable)
                await OpenFullDocument();
            else
                await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
            rowActionTaps = 0;
        }
        async Task OpenFullDocument()
        {
            // Nothing happens for an attachment with no file name.
            if (!string.IsNullOrEmpty(ServiceAgreementAttachment.FileName))
            {
                if (CheckImageExtension(ServiceAgreementAttachment.FileName))
                {
                    // IndexOf finds the attachment in the carousel. For example, the third of four
                    // images gives Position 2, so both buttons show.
                    Position = AttachmentsForCarousel.IndexOf(ServiceAgreementAttachment);
                    // The right button shows only when a later image exists, the left only when an
                    // earlier one does.
                    IsRightSwipeButtonShow = Position < AttachmentsForCarousel.Count - 1;
                    IsLeftSwipeButtonShow = Position > 0;
                    ItemDetailPopup = true;
                    MessagingCenter.Send<ServiceAgreementAttachmentsViewModel, bool>(this, "RadSlidePickerDailog", ItemDetailPopup);
                }
                
                // The ItemDetailPopup checks below keep an image just shown in the carousel from
                // also being downloaded or opened in the web view.
                if (Device.RuntimePlatform == Device.Android)
                {
                    if (!ItemDetailPopup)
                    {
                        // IsBusy stays true until Downloader_OnFileDownloaded clears it.
                        IsBusy = true;
                        // The stored name joins the base name of FilePath with the extension of
                        // FileName. For example, FilePath "docs/7f3c" and FileName "Plan.pdf" give
                        // "7f3c.pdf".
                        var fileName = Path.GetFileNameWithoutExtension(ServiceAgreementAttachment.FilePath);
                        var fileExtension = Path.GetExtension(ServiceAgreementAttachment.FileName);
                        var fileNameToStore = fileName + fileExtension;
                        // Removing before adding leaves this handler subscribed once on the shared
                        // downloader, so repeated opens don't run it twice.
                        downloader.OnFileDownloaded -= Downloader_OnFileDownloaded;
                        downloader.OnFileDownloaded += Downloader_OnFileDownloaded;
                        downloader.DownloadFile(ServiceAgreementAttachment.FilePath, fileNameToStore);
                    }
                }
                else
                {
                    if (!ItemDetailPopup)
                    {
                        // Other platforms pass the remote path and file name to ImageWebViewModel
                        // instead of downloading.
                        var documentDTO = Tuple.Create(ServiceAgreementAttachment.FilePath, ServiceAgreementAttachment.FileName);
                        await NavigationService.NavigateToAsync<ImageWebViewModel>(documentDTO);
                    }
                }

                
            }
        }

        public void RemoveDownloader()
        {
            downloader = null;
        }

        async void Downloader_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            // Unsubscribes through a fresh lookup of the global downloader, because the field may
            // already be null after RemoveDownloader.
            DependencyService.Get<IDownloader>(DependencyFetchTarget.GlobalInstance).OnFileDownloaded -= Downloader_OnFileDownloaded;
            IsBusy = false;
            // After RemoveDownloader only the busy flag is cleared; the saved file is not opened.
            if (downloader == null)
                return;
            if (e.FileSaved)
                DependencyService.Get<IFileUtility>(DependencyFetchTarget.GlobalInstance).OpenDocument(e?.FilePath);
            else
                await DialogService.ShowAlertAsync("", "Error while saving the file", "Close");
        }

        public async Task NextImageSlide()
        {
            if (nextTaps == 0)
                nextTaps++;
            else
                return;
            IsSwipeEnabled = false;
            // Example with 3 images: moving from 1 to 2 shows the left button, and because 2
            // equals Count - 1 the right button is hidden.
            Position = Position + 1;
            IsLeftSwipeButtonShow = (Position >= 1);
            if (position == AttachmentsForCarousel.Count - 1)
                IsRightSwipeButtonShow = false;
            // Swiping stays disabled for 300 ms after the move, and the tap guard is held for the
            // same time.
            await Task.Delay(300);
            IsSwipeEnabled = true;
            nextTaps = 0;
        }

        public void PreviousImageSlide()
        {
            if (prevTaps == 0)
                prevTaps++;
            else
                return;
            Position--;
            // Stepping back always leaves a later image, so the right button shows whenever the
            // carousel has more than one image. Reaching position 0 (e.g. 1 to 0) hides the left
            // button.
            IsRightSwipeButtonShow = AttachmentsForCarousel?.Count > 1;
            if (position == 0)
                IsLeftSwipeButtonShow = false;

            prevTaps = 0;
        }
    }
}
