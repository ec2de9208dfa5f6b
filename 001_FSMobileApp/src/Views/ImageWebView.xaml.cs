/*
 * Code-behind for a BaseView page whose constructor only builds its XAML-declared layout.
 */
using Xamarin.Forms;

using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;

namespace FSMobileApp.Views
{
    public partial class ImageWebView : BaseView
    {
        public ImageWebView()
        {
            // Creates the controls from the XAML markup; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
