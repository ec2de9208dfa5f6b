using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EstimateCell : ContentView
    {
        /// <summary>
        /// Needs the XAML-declared x:Name "EstimatesCell"; the popup bindings reference it.
        /// </summary>
        public EstimateCell()
        {
            // Must run before any x:Name field is read.
            InitializeComponent();
        }
    }
}
