using FFImageLoading.Forms;
using FSMobileApp.Helpers;
using FSMobileApp.Interfaces;
using FSMobileApp.Localization;
using FSMobileApp.Model;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModel;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.LatestVersion;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.Color;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddImagesView : WorkOrderBaseView
    {
        public AddImagesView()
        {
            InitializeComponent();
            // This screen reuses the shared work-order layout but offers no "more" menu, so that
            // button is hidden here.
            MoreButton.IsVisible = false;
        }
    }
}
