using System;
using System.Threading.Tasks;
using FSMobileApp.Helpers;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views.Base;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    public partial class PriceBookSubCategorySelectorView : BaseView
    {
        public PriceBookSubCategorySelectorView()
        {
            InitializeComponent();
            // Runs the hide animation so the cart starts out of view; the constructor does not
            // wait for it.
            ShoppingCartDailogVisible(false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Unsubscribing first keeps one handler when the page appears again; otherwise each
            // appearance adds another.
            MessagingCenter.Unsubscribe<ViewModelBase, bool>(this, "ShoppingCartDailog");
            MessagingCenter.Subscribe<ViewModelBase, bool>(this, "ShoppingCartDailog", (sender, arg) =>
            {
                ShoppingCartDailogVisible(arg);
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<ViewModelBase, bool>(this, "ShoppingCartDailog");
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Passing Weidth to ShoppingCartTemplate
            ShoppingCartContainer.CartWidth = width;
        }
        private void Button_Clicked(object sender, EventArgs e)
        {
            PriceBookSubCategorySelectorViewModel vm = BindingContext as PriceBookSubCategorySelectorViewModel;
            if(vm != null)
            {
                var button = (Button)sender;
                // Matched on exact button text; any other text leaves SelectedIndex unchanged.
                switch (button.Text)
                {
                    case "All":
                        vm.SelectedIndex = 0;
                        break;
                    case "Selected Items":
                        vm.SelectedIndex = 1;
                        break;
                    case "Frequently Used Items":
                        vm.SelectedIndex = 2;
                        break;
                }
            }
        }
        /// <summary>
        /// Callers never await this, so a show and a hide can overlap.
        /// </summary>
        private async void ShoppingCartDailogVisible(bool flag)
        {
            if (flag)
            {
                ShoppingCartBackground.IsVisible = flag;
                ShoppingCartContainer.IsVisible = flag;
                await ShoppingCartContainer.TranslateTo(0, 0, 400, Easing.SinIn);
            }
            else
            {
                // The panel slides up 235 units before the backdrop hides, and stays visible 250
                // ms longer so the motion finishes before it hides.
                await ShoppingCartContainer.TranslateTo(0, -235, 400, Easing.SinOut);
                ShoppingCartBackground.IsVisible = flag;
                await Task.Delay(250);
                ShoppingCartContainer.IsVisible = flag;
            }
        }
    }
}
