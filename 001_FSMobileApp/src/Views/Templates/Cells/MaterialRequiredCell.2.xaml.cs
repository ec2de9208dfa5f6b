using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialRequiredCell : ContentView
    {
        public MaterialRequiredCell()
        {
            // Builds the compiled XAML layout; bindings using x:Reference ContentView resolve
            // against this view.
            InitializeComponent();
        }
    }
}
