/*
 * Xamarin.Forms content view whose constructor only loads its XAML layout.
 */
using Xamarin.Forms;

#nullable enable

namespace FSMobileApp.Views
{

    public partial class EstimatesTotalView : ContentView
    {
        public EstimatesTotalView()
        {
            // Named XAML elements stay unset until this runs.
            InitializeComponent();

        }
    }
}
