/*
 * Drives a page that shows either one item or a swipeable carousel of ticket attachments, and
 * Initialize picks the mode from the shape of the navigation data. A two-string tuple shows a
 * single file, either as a bundled default image name or as a Uri to load. A four-item tuple fills
 * AttachmentsForCarousel with non-document attachments and starts at a given index. The swipe
 * commands move Position and recompute which arrow buttons are visible, and the tap counters keep
 * overlapping taps from running a handler twice. Back and done both leave the page through the
 * same method.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp.Extension;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;
using EvleLio.Extension;

namespace FSMobileApp.ViewModels
{
    public class ImageWebViewModel : ViewModelBase
    {
        /// <summary>
        /// Address loaded when the single item is not shown as a default image; only Initialize
        /// sets it.
        /// </summary>
        private Uri content;

        /// <summary>
        /// Single-entry guards: a handler runs only when its counter is 0, sets it to 1 while
        /// working and puts it back to 0 when finished, so a repeat tap in between returns at once.
        /// </summary>
        int prevTaps = 0;
        int nextTaps = 0;
        int backTaps = 0;

        private string navBackTitle;
        public Uri Content
        {
            get { return content; }
            set
            {
                content = value;
                RaisePropertyChanged(() => Content);

            }
        }
        public string NavBackTitle
        {
            get { return navBackTitle; }
            set { navBackTitle = value; RaisePropertyChanged(() => NavBackTitle); }
        }

        private string navTitle;
        public string NavTitle
        {
            get { return navTitle; }
            set { navTitle = value; RaisePropertyChanged(() => NavTitle); }
        }

        private bool isDefaultImage;
        public bool IsDefaultImage
        {
            get { return isDefaultImage; }
            set { isDefaultImage = value; RaisePropertyChanged(() => IsDefaultImage); }
        }

        private string defaultImage;
        public string DefaultImage
        {
            get { return defaultImage; }
            set { defaultImage = value; RaisePropertyChanged(() => DefaultImage); }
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
        private ObservableCollection<Attachment> attachmentsForCarousel;
        public ObservableCollection<Attachment> AttachmentsForCarousel
        {
            get { return attachmentsForCarousel; }
            set { attachmentsForCarousel = value; RaisePropertyChanged(() => AttachmentsForCarousel); }
        }
        private int position;
        public int Position
        {
            get { return position; }
            set
            {
                // Clamps one step past either end: -1 becomes 0 and Count becomes Count - 1, so
                // with 3 items a move from 2 to 3 stays at 2. Other out-of-range values pass
                // through unchanged. Any value other than -1 reads AttachmentsForCarousel.Count,
                // so the collection must be assigned first.
                if (value == -1)
                {
                    value = 0;
                }
                else if (value == AttachmentsForCarousel.Count)
                {
                    value -= 1;
                }
                position = value;
                RaisePropertyChanged(() => Position);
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

        private bool isDocument;
        public bool IsDocument
        {
            get { return isDocument; }
            set { isDocument = value; RaisePropertyChanged(() => IsDocument); }
        }
        /// <summary>
        /// Each get builds a new Command, and both this and DoneCommand route to BackPressed, so
        /// its guard covers either button.
        /// </summary>
        public ICommand BackPressedCommand
        {
            get
            {
                return new Command(() =>
                {
                    BackPressed();
                });
            }
        }

        public ICommand DoneCommand
        {
            get
            {
                return new Command(() =>
                {
                    BackPressed();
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


        /// <summary>
        /// Chooses the display mode from the runtime type of navigationData. Any other type leaves
        /// the content properties unset and fills only the back title.
        /// </summary>
        public override Task Initialize(object navigationData)
        {
            if (navigationData is Tuple<string, string>)
            {
                Tuple<string, string> data = navigationData as Tuple<string, string>;
                string img = Convert.ToString(data.Item1);
                // An item counts as a default image when it names one of the three bundled
                // placeholders or its extension passes CheckImageExtension. Anything else is
                // handed to the Uri constructor, which throws on a string that is not an absolute
                // URI.
                var isImage = CheckImageExtension(img);
                if (img == ConstantVariables.DefaultImageDisplay.MaterialImage ||
                   img == ConstantVariables.DefaultImageDisplay.ServiceImage ||
                   img == ConstantVariables.DefaultImageDisplay.LaborImage || isImage)
                {
                    IsDefaultImage = true;
                    DefaultImage = img;
                }
                else
                {
                    IsDefaultImage = false;
                    Content = new Uri(img);
                }
                // IsDocument marks the single-item mode, and the carousel branch sets it false.
                IsDocument = true;
                NavTitle = data?.Item2;
            }
            else if (navigationData is Tuple<string, string, ObservableCollection<Attachment>, int>)
            {
                IsDocument = false;
                Tuple<string, string, ObservableCollection<Attachment>, int> data = navigationData as Tuple<string, string, ObservableCollection<Attachment>, int>;
                NavTitle = data?.Item2;
                // Only non-document attachments enter the carousel. Item4 is applied to this
                // filtered list, and it has to be assigned after it because the Position setter
                // reads its Count.
                AttachmentsForCarousel = data.Item3.Where(x => x.IsDocument == false).ToObservableCollection();
                Position = data.Item4;
                // The left arrow shows when not on the first item. The right arrow shows whenever
                // there is more than one item, even when starting on the last.
                IsLeftSwipeButtonShow = Position >= 1;
                IsRightSwipeButtonShow = AttachmentsForCarousel.Count > 1;
            }

            NavBackTitle = AppResources.BackTitle;
            return base.Initialize(navigationData);
        }

        /// <summary>
        /// The guard stays set until the pop completes, so taps made during navigation are ignored.
        /// </summary>
        async void BackPressed()
        {
            if (backTaps == 0)
                backTaps++;
            else
                return;
            LoggerService.ACTrackEvent(IMAGES_WEB_VIEW, "Back");
            await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();

            backTaps = 0;
        }

        public async Task NextImageSlide()
        {
            if (nextTaps == 0)
                nextTaps++;
            else
                return;
            // Swiping stays off for 300 ms after a move, and the guard is released only after that
            // delay, so there is at most one forward step per 300 ms.
            IsSwipeEnabled = false;

            Position++;
            IsLeftSwipeButtonShow = Position >= 1;
            // Reads the field after the setter may have clamped it: with 4 items, moving from 2 to
            // 3 hides the right arrow.
            if (position == AttachmentsForCarousel.Count - 1)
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
            // From 0 the setter turns -1 back into 0, so stepping back on the first item stays
            // there and hides the left arrow.
            Position = Position - 1;
            IsRightSwipeButtonShow = AttachmentsForCarousel.Count > 1;

            if (position == 0)
            {
                IsLeftSwipeButtonShow = false;

            }

            prevTaps = 0;
        }

    }
}
