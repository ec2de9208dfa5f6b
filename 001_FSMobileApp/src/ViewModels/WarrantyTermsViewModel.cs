using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using FSMobileApp.ViewModels.Base;

namespace FSMobileApp.ViewModels
{
    /// <summary>
    /// Shows warranty terms from HTML passed in as navigation data. Back and Done both return to
    /// the payment screen.
    /// </summary>
    public class WarrantyTermsViewModel : ViewModelBase
    {
        HtmlWebViewSource content = new HtmlWebViewSource();
        int backTaps;

        string navBackTitle;

        /// <summary>
        /// Get or set Content
        /// </summary>
        public HtmlWebViewSource Content
        {
            get { return content; }
            set
            {
                content = value;
                RaisePropertyChanged(() => Content);
            }
        }

        /// <summary>
        /// Gets or sets the NavBackTitle property value
        /// </summary>
        public string NavBackTitle
        {
            get { return navBackTitle; }
            set
            {
                navBackTitle = value;
                RaisePropertyChanged(() => NavBackTitle);
            }
        }

        /// <summary>
        /// Gets or sets the BackPressed command
        /// </summary>
        public ICommand BackPressedCommand => new Command(() => BackPressed());
        /// <summary>
        /// Gets or sets the Done command
        /// </summary>
        public ICommand DoneCommand => new Command(() => BackPressed());

        /// <summary>
        /// Warranty terms and condition view model constructor.
        /// </summary>
        public WarrantyTermsViewModel()
        {
            backTaps = 0;
        }

        /// <summary>
        /// Page initialize
        /// </summary>
        /// <returns>The initialize.</returns>
        public override Task Initialize(object navigationData)
        {
            // The navigation data is used as the markup itself. Values that are not strings go
            // through Convert.ToString.
            string content = Convert.ToString(navigationData);
            // This changes the existing source in place, so no change notification is raised for
            // Content.
            Content.Html = content;
            NavBackTitle = AppResources.BackTitle;
            return base.Initialize(navigationData);
        }
        private async void BackPressed()
        {
            // Log Event to Azure
            LoggerService.ACTrackEvent(WARRANTY_TERMS_CONDITION, "Back", null);
         
            // Every tap is logged before this guard, but only the first one navigates until the
            // pop completes.
            if (backTaps == 0)
            {
                backTaps++;
            }
            else
            {
                return;
            }
            await NavigationService.NavigateToPopAsync<FinishPayViewModel>();
            backTaps = 0;
        }
    }
}
