using Xamarin.Forms;

namespace FSMobileApp.Views.Templates
{
	public partial class AgreementDetailPopup : ContentView
	{
		public AgreementDetailPopup()
		{
			// Named elements such as title and DoneBtn stay null until this runs.
			InitializeComponent();
		}
	}
}
