using FSMobileApp.Models;
using FSMobileApp.ViewModels;
using Newtonsoft.Json;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates
{
    public partial class ShoppingCartTemplate : ContentView
    {
        public double CartWidth
        {
            // Going through GetValue and SetValue lets pages bind this width.
            get { return (double)GetValue(CartWidthProperty); }
            set { SetValue(CartWidthProperty, value); }
        }

        public ICommand CartItemIncrementCommand
        {
            get { return (ICommand)GetValue(CartItemIncrementCommandProperty); }
            set { SetValue(CartItemIncrementCommandProperty, value); }
        }

        public ICommand CartItemDecrementCommand
        {
            get { return (ICommand)GetValue(CartItemDecrementCommandProperty); }
            set { SetValue(CartItemDecrementCommandProperty, value); }
        }

        public ShoppingCartTemplate()
        {
            // InitializeComponent must run first, because CartContent is only assigned when the
            // XAML loads.
            InitializeComponent();
            // The display width is read once here, so a later rotation leaves the width unchanged.
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            CartContent.WidthRequest = mainDisplayInfo.Width;
        }

    }
}
