using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    public partial class InventoryView : ContentView
    {
        public InventoryView()
        {
            // Loads the XAML layout; without this call the view renders empty.
            InitializeComponent();
        }
    }
}
