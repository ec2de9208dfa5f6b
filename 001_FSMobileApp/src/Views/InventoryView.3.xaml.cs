using Acr.UserDialogs;
using FFImageLoading.Forms;
using FSMobileApp.Interface;
using FSMobileApp.Messages;
using FSMobileApp.Models;
using FSMobileApp.Repository;
using Telerik.XamarinForms.DataControls.Events;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryView : ContentView
    {
        public InventoryView()
        {
            // Builds the controls declared in the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
