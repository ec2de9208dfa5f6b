/*
 * Holds a PDF content stream and titles for a viewer page, taken from navigation data in
 * Initialize. Both the back and done commands log a back event and pop to the documents view
 * model.
 */
using System;
using System.Windows.Input;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.IO;

namespace FSMobileApp.ViewModels
{
    public class PdfViewerViewModel : ViewModelBase
    {
        /// <summary>
        /// Tap counter used as a guard, so only one back navigation runs at a time.
        /// </summary>
        private int backTaps;
        private Stream contentStream;
        private string navBackTitle;

        public Stream ContentStream
        {
            get { return contentStream; }

            set
            {
                contentStream = value;
                RaisePropertyChanged(() => ContentStream);
            }
        }

        public string NavBackTitle
        {
            get { return navBackTitle; }

            set
            {
                navBackTitle = value;
                RaisePropertyChanged(() => NavBackTitle);
            }
        }

        public ICommand BackPressedCommand => new Command(() => BackPressed());

        public ICommand DoneCommand => new Command(() => BackPressed());

        private async void BackPressed()
        {
            // The first tap moves the counter from 0 to 1. Any tap while the pop is still awaited
            // returns early, and the counter is reset to 0 after the pop completes.
            if (backTaps == 0)
                ++backTaps;
            else
                return;

            LoggerService.ACTrackEvent(IMAGES_WEB_VIEW, "Back", null);
            await NavigationService.NavigateToPopAsync<DocumentsViewModel>();
            backTaps = 0;
        }

        public override Task Initialize(object navigationData)
        {
            backTaps = 0;

            // Any other payload type leaves the stream and title as they were.
            var param = navigationData as Tuple<Stream, string>;
            if (param != null)
            {
                ContentStream = param.Item1;
                NavTitle = param.Item2;
            }

            NavBackTitle = AppResources.BackTitle;
            return base.Initialize(navigationData);
        }
    }
}
