using FSMobileApp.Dialog;
using FSMobileApp.Iterface;
using FSMobileApp.Repository;
using FSMobileApp.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiscountSelectorView : BaseView
    {


        public DiscountSelectorView()
        {
            InitializeComponent();
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs on every size change, so the inner grid keeps requesting the view's current
            // full width.
            GridInnerLayout.WidthRequest = width;
        }
    }
}
