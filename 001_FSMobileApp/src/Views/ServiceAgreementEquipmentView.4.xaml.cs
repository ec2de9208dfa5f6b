using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FSMobileApp.Repositories;
using FSMobileApp.Models;
using FSMobileApp.ViewModels;
using FSMobileApp.Utils;
using Telerik.XamarinForms.DataGrid;
using FSMobileApp.Views;

namespace FSMobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ServiceAgreementEquipmentView : WorkOrderBaseView
	{
	}
}
