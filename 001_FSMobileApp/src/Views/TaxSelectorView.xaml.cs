using FSMobileApp.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaxSelectorView : BaseView
    {
        public TaxSelectorView()
        {
            InitializeComponent();
        }


        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Each layout pass resizes the inner grid to match the width this view was allocated.
            GridInnerLayout.WidthRequest = width;
        }
    }
}
