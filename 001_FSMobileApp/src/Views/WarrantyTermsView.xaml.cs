/*
 * Code-behind for a compiled XAML page that derives from BaseView.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WarrantyTermsView : BaseView
    {
        public WarrantyTermsView()
        {
            // Builds the XAML-declared layout; named elements exist only after this call.
            InitializeComponent();   
        }
    }
}
