using FSMobileApp.Views;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SingleImageEditView : WorkOrderBaseView
	{

		public SingleImageEditView()
		{
			InitializeComponent();
			// Hides the shared layout's extra-options button on this single-image screen.
			MoreButton.IsVisible = false;
		}
	}
}
