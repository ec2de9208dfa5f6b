using Acr.UserDialogs;
using FSMobileApp.Constants;
using FSMobileApp.Helpers;
using FSMobileApp.Models;
using FSMobileApp.Services;
using Plugin.Multilingual;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LabourItemView : BaseView {
		LabourModel selectedData;
		NumericInput labourKm;
		public LabourItemView () {
			// Builds the XAML-defined controls; named elements stay null until this call returns.
			InitializeComponent ();
		}
	}
}
