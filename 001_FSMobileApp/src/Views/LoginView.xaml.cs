using FSMobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentPage
    {
        public LoginView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each time the page appears, LoginViewModel.OnAppearingCommand checks whether a newer app
        /// version is in the store.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as LoginViewModel)?.OnAppearingCommand.Execute(null);
        }
    }
}
