using FSMobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FinishPayView : WorkOrderBaseView
	{
		
	}
}
