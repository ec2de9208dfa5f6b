using Xamarin.Forms;

namespace FSMobileApp.Views
{
	public partial class PriceBookSubCategorySelectorView : BaseView
	{
		public PriceBookSubCategorySelectorView()
        {
            // Loads the XAML, whose bindings reference this page by its x:Name.
            InitializeComponent();
        }
	}
}
