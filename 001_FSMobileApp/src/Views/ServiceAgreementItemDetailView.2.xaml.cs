using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FSMobileApp.Renderer;
using Telerik.XamarinForms.Input;
using FSMobileApp.ViewModels.Popups;
using FSMobileApp.Models.SchedulerModels;
using FSMobileApp.Models.DataModels;
using Xamarin.Forms.Shapes;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceAgreementItemDetailView : Xamarin.Forms.ContentView
    {
        #region icommand
        /// <summary>
        /// The transparent button over the thumbnail binds to this through x:Reference and sends
        /// its own binding context as the parameter; while null, taps do nothing.
        /// </summary>
        public static readonly BindableProperty ImageTapCommandProperty =
            BindableProperty.Create(
                "ImageTapCommand",
                typeof(ICommand),
                typeof(ServiceItemDetailView),
                null,
                BindingMode.OneWay);
        #endregion
    }
}
