using FSMobileApp.Constants;
using FSMobileApp.CustomResources;
using FSMobileApp.DataService;
using FSMobileApp.Helpers;
using FSMobileApp.Model;
using FSMobileApp.PopupControls;
using FSMobileApp.ViewModel;
using Plugin.Media;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddImagesView : WorkOrderBaseView
    {
        public AddImagesView()
        {
            // Creates the XAML controls commentEntry and AddImage; those fields stay null until
            // this call runs.
            this.InitializeComponent();
        }
    }
}
