/*
 * Lists a job site's attachments and opens the one the user picks. Images open in an in-page slide
 * popup and PDFs in a viewer page; other files go through a platform download on Android or to
 * ImageWebViewModel elsewhere. Initialize fetches the list from IJobSiteService, drops attachments
 * of the current work ticket and derives an image-only AttachmentsForCarousel. OpenRowActionPopup
 * records the chosen attachment in JobSiteAttachment, and SelectedRowAction then passes that
 * shared selection to OpenFullDocument. The swipe commands move PositionIndex through the carousel
 * while the popup is open, and tap counters drop repeat taps while a handler is still running.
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
using FSMobileApp.Services.JobSite;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using EvleLio.Extension;

namespace FSMobileApp.ViewModels
{
    public class JobSiteImagesViewModel : ViewModelBase
    {
        /// <summary>
        /// Each counter is a single-entry guard: zero lets the handler run, it is set to one while
        /// working and reset at the end. Initialize also zeroes backTaps and rowActionTaps.
        /// </summary>
        int backTaps, rowActionTaps, prevTaps, nextTaps = 0;
        private readonly IJobSiteService jobSiteService;
        /// <summary>
        /// Platform downloader resolved through DependencyService. RemoveDownloader sets it to
        /// null, and the download-finished handler checks for that before acting.
        /// </summary>
        private IDownloader downloader;
        private ObservableCollection<JobSiteAttachment> jobSiteAttachments;
        public ObservableCollection<JobSiteAttachment> JobSiteAttachments
        {
            get => jobSiteAttachments; set
            {
                jobSiteAttachments = value;
                // ItemsCount follows only reassignment of the collection, not later adds or
                // removes, and a null collection gives 0.
                ItemsCount = jobSiteAttachments?.Count ?? 0;
                RaisePropertyChanged(() => JobSiteAttachments);
            }
        }

        private ObservableCollection<JobSiteAttachment> attachmentsForCarousel;
        public ObservableCollection<JobSiteAttachment> AttachmentsForCarousel
        {
            get { return attachmentsForCarousel; }
            set { attachmentsForCarousel = value; RaisePropertyChanged(() => AttachmentsForCarousel); }
        }
        private int itemsCount;
        public int ItemsCount
        {
            get => itemsCount; set
            {
                itemsCount = value;
                RaisePropertyChanged(() => ItemsCount);
            }
        }

        private JobSiteAttachment jobSiteAttachment;
        public JobSiteAttachment JobSiteAttachment
        {
            get => jobSiteAttachment; set
            {
                jobSiteAttachment = value;
                RaisePropertyChanged(() => JobSiteAttachment);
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
        private int positionIndex;
        public int PositionIndex
        {
            get { return positionIndex; }
            set
            {
                // Unlike ImageWebViewModel.Position, this setter does no clamping. Assigning the
                // current value raises no change notification.
                if (value == positionIndex) return;
                positionIndex = value;
                RaisePropertyChanged(() => PositionIndex);
            }
        }
        private bool swipeEnabled = true;
        public bool IsSwipeEnabled
        {
            get => swipeEnabled; set
            {
                swipeEnabled = value;
                RaisePropertyChanged(() => IsSwipeEnabled);

            }
        }
        private bool isLeftSwipeButtonShow;
        public bool IsLeftSwipeButtonShow
        {
            get => isLeftSwipeButtonShow; set
            {
                isLeftSwipeButtonShow = value;
                RaisePropertyChanged(() => IsLeftSwipeButtonShow);
            }
        }

        private bool isRightSwipeButtonShow;
        public bool IsRightSwipeButtonShow
        {
            get => isRightSwipeButtonShow; set
            {
                isRightSwipeButtonShow = value;
                RaisePropertyChanged(() => IsRightSwipeButtonShow);
            }
        }

        public JobSiteImagesViewModel(IJobSiteService jobSiteService)
        {
            this.jobSiteService = jobSiteService;
            // Resolved once per instance, and OpenFullDocument subscribes its download handler to
            // this same object.
            downloader = DependencyService.Get<IDownloader>();
        }
        public override async Task Initialize(object navigationData)
        {
            IsBusy = true;
            // Resets guards left over from an earlier visit so back and row actions work again.
            backTaps = rowActionTaps = 0;
            var jobSite = navigationData as Tuple<JobSite, string>;
            if (jobSite != null)
            {
                var response = await jobSiteService.GetJobSiteAttachment(jobSite.Item1.ID);
                // A null or empty result leaves both collections as they were.
                if (response?.Count > 0)
                {
                    // Excludes attachments belonging to the ticket given in Item2, comparing
                    // lowercased strings: Item2 "WT-10" drops an attachment whose WorkTicketNo is
                    // "wt-10".
                    JobSiteAttachments = response.Where(x => Convert.ToString(x.WorkTicketNo).ToLower() != Convert.ToString(jobSite?.Item2).ToLower()).ToObservableCollection();
                    int automationIndex = 0;
                    // Numbers the remaining items 0, 1, 2 and so on in list order.
                    JobSiteAttachments?.ForEach((x) => x.AutomationIndex = automationIndex++);

                    // The carousel holds the same attachment objects as the full list, so
                    // OpenFullDocument can find the selected item in it with IndexOf.
                    AttachmentsForCarousel = JobSiteAttachments?.Where(x => CheckImageExtension(x.FileName)).ToObservableCollection();
                }
            }


            IsBusy = false;
        }

        public ICommand BackPressed
        {
            get
            {
                return new Command(() =>
                {
                    BackCustomerInfo();

                });
            }
        }
        public ICommand ClosePopUpCommand
        {
            get
            {
                return new Command(() =>
                {
                    CloseSAPopup();

                });
            }
        }
        public ICommand OpenPopUpCommand
        {
            get
            {
                return new Command<JobSiteAttachment>((JobSiteAttachment Item) =>
                {
                    OpenRowActionPopup(Item);
                });
            }
        }
        public ICommand SelectedActionCommand
        {
            get
            {
                return new Command<RadioStaticList>(async (RadioStaticList item) =>
                {
                    await SelectedRowAction(item);
                });
            }
        }

        public ICommand SwipeLeftCommand => new Command(() =>
        {
            PreviousImageSlide();
        });

        public ICommand SwipeRightCommand => new Command(async () =>
        {
            await NextImageSlide();
        });

        public void BackCustomerInfo()
        {
            if (backTaps == 0)
                backTaps++;
            else
                return;
            LoggerService.ACTrackEvent(JOB_SITE_IMAGE, "Back");
            // Nulling the downloader first makes a download still in flight finish without opening
            // a file after the page is left.
            RemoveDownloader();
            // Navigation runs on the main thread, and the guard resets only after the pop
            // completes.
            Device.BeginInvokeOnMainThread(async () => { await NavigationService.NavigateToPopAsync<CustomerInfoViewModel>(); backTaps = 0; });
        }

        private void CloseSAPopup()
        {
            ItemDetailPopup = false;
            // Popup state is broadcast under "RadSlidePickerDailog": OpenFullDocument sends true
            // on this key and this method sends false.
            MessagingCenter.Send(this, "RadSlidePickerDailog", ItemDetailPopup);
        }

        public void OpenRowActionPopup(JobSiteAttachment item)
        {
            if (item == null)
                return;

            JobSiteAttachment = item;
            // Toggles the row's own action popup, so tapping the same row twice closes it again. A
            // null item returns early and leaves the previous selection in place.
            item.IsOpenPopup = !item.IsOpenPopup;
        }
        public async Task SelectedRowAction(RadioStaticList item)
        {
            if (rowActionTaps == 0)
                rowActionTaps++;
            else
                return;
            LoggerService.ACTrackEvent(IMAGES_WEB_VIEW, "Open Full Image");
            // The row popup closes before anything opens.
            JobSiteAttachment.IsOpenPopup = false;
            // When offline, nothing opens and an alert is shown instead.
            if (IsInternetAvailable)
            {
                await OpenFullDocument();
            }
            else
            {
                await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
            }
            rowActionTaps = 0;
        }
        private async Task OpenFullDocument()
        {
            if (!string.IsNullOrEmpty(JobSiteAttachment.FileName))
            {

                // Matches only a lowercase ".pdf" suffix, since EndsWith is case-sensitive. A
                // downloaded file is wrapped in a MemoryStream, handed to the viewer with its file
                // name, and the method returns. A null result falls through to the checks below.
                if (JobSiteAttachment.FileName.EndsWith(".pdf"))
                {
                    IsBusy = true;
                    var pdfStream = await jobSiteService.DownloadPdf(JobSiteAttachment.FilePath);
                    if (pdfStream != null)
                    {
                        var pdfData = Tuple.Create(new MemoryStream(pdfStream) as Stream, JobSiteAttachment.FileName);
                        await NavigationService.NavigateToAsync<PdfViewerViewModel>(pdfData, false);
                        IsBusy = false;
                        return;
                    }

                    IsBusy = false;
                }


                // Images open in the slide popup at their carousel index. With 5 images and the
                // third selected, PositionIndex is 2 and both arrows show.
                if (CheckImageExtension(JobSiteAttachment.FileName))
                {
                    PositionIndex = AttachmentsForCarousel.IndexOf(JobSiteAttachment);
                    IsRightSwipeButtonShow = PositionIndex < AttachmentsForCarousel?.Count - 1;
                    IsLeftSwipeButtonShow = PositionIndex >= 1;
                    ItemDetailPopup = true;
                    MessagingCenter.Send(this, "RadSlidePickerDailog", ItemDetailPopup);
                }

                // On Android, a file that did not open the popup is downloaded and then opened
                // with the platform file handler. Elsewhere it goes to ImageWebViewModel as a
                // two-string tuple, which that page treats as a single item.
                if (Device.RuntimePlatform == Device.Android)
                { 
                    {
                        if (!ItemDetailPopup)
                        {
                            IsBusy = true;
                            // The local name joins the base name of FilePath with the extension of
                            // FileName: FilePath ".../a1b2.tmp" and FileName "plan.docx" give
                            // "a1b2.docx".
                            string ext = Path.GetFileNameWithoutExtension(JobSiteAttachment.FilePath);
                            string ex2 = Path.GetExtension(JobSiteAttachment.FileName);
                            var pId = ext + ex2;
                            // Removing before adding keeps a single subscription of this handler
                            // however many files are opened.
                            downloader.OnFileDownloaded -= Downloader_OnFileDownloaded;
                            downloader.OnFileDownloaded += Downloader_OnFileDownloaded;
                            downloader.DownloadFile(JobSiteAttachment.FilePath, pId);
                        }
                    }
                }
                else
                {
                    if (!ItemDetailPopup)
                    {
                        var navParam = Tuple.Create(JobSiteAttachment.FilePath, JobSiteAttachment.WorkTicketNo);
                        await NavigationService.NavigateToAsync<ImageWebViewModel>(navParam, false);
                    }
                }
            }

        }
        public void RemoveDownloader()
        {
            downloader = null;
        }
        /// <summary>
        /// Runs when the platform download finishes. It clears busy first and does nothing more if
        /// the user has already left the page.
        /// </summary>
        private async void Downloader_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            IsBusy = false;
            if (downloader == null)
                return;

            if (e.FileSaved)
                DependencyService.Get<IFileUtility>().OpenDocument(e?.FilePath);
            else
                await DialogService.ShowAlertAsync("", "Error while saving the file", "Close");

        }
        /// <summary>
        /// Follows the same stepping rules as ImageWebViewModel: swipes are disabled and the guard
        /// held for 300 ms per forward step. The right arrow hides on reaching the last image, so
        /// with 3 images a move from 1 to 2 hides it.
        /// </summary>
        public async Task NextImageSlide()
        {
            if (nextTaps == 0)
                nextTaps++;
            else
                return;
            IsSwipeEnabled = false;
            PositionIndex += 1;
            IsLeftSwipeButtonShow = PositionIndex >= 1;
            if (positionIndex == AttachmentsForCarousel.Count - 1)
            {
                IsRightSwipeButtonShow = false;
            }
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
            PositionIndex -= 1;
            // A null carousel makes this comparison false, which hides the right arrow.
            IsRightSwipeButtonShow = AttachmentsForCarousel?.Count > 1;
            if (positionIndex == 0)
            {
                IsLeftSwipeButtonShow = false;
            }

            prevTaps = 0;
        }
    }
}
