using Xamarin.Forms;
using FFImageLoading.Forms;
using FSMobileApp.Models;
using FSMobileApp.ViewModels;
using static FSMobileApp.Constants.Constants;
using FSMobileApp.Framework.WorkOrders;

namespace FSMobileApp.Views
{
    public partial class SingleImageEditView : WorkOrderBaseView
    {
        public SingleImageEditView() : base()
        {
            // Builds the XAML layout; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
