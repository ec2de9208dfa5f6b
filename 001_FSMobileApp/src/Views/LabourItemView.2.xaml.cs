using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    public partial class LabourItemView : BaseView
    {
        /// <summary>
        /// Layout, bindings and the view model are all set up in the XAML.
        /// </summary>
        public LabourItemView()
        {
            InitializeComponent();
        }
    }
}
