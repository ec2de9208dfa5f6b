using System.IO;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FSMobileApp.ViewModels;
using System.Windows.Input;
using Xamarin.Essentials;

namespace FSMobileApp.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
        public partial class ShoppingCartTemplate : ContentView
    { 
        public ShoppingCartTemplate()
        {
            InitializeComponent();            
        }

        public double CartWidth
        {
            get { return (double)this.GetValue(CartWidthProperty); }
            set
            {
                this.SetValue(CartWidthProperty, value);

            }
        }

        /// <summary>
        /// The default is read once from the main display's width, when the type is first
        /// initialized. The change callback runs only on later changes, so the default alone never
        /// reaches CartContent.WidthRequest.
        /// </summary>
        public static readonly BindableProperty CartWidthProperty =
            BindableProperty.Create("CartWidth", typeof(double), typeof(ShoppingCartTemplate), DeviceDisplay.MainDisplayInfo.Width, BindingMode.TwoWay, null,
            propertyChanged: (parentValues, oldVal, newVal) =>
            {
                // The callback is static, so the instance comes from its first argument.
                var root = parentValues as ShoppingCartTemplate;
                if (root != null)
                {
                    // A value that is not a double leaves the width request unchanged.
                    if (newVal is double parsedValue)
                    {
                        root.CartContent.WidthRequest = parsedValue;
                    }
                }
            });

        /// <summary>
        /// Increment command
        /// </summary>
        public ICommand CartItemIncrementCommand
        {
            get { return (ICommand)GetValue(CartItemIncrementCommandProperty); }
            set { SetValue(CartItemIncrementCommandProperty, value); }
        }
       
        /// <summary>
        /// Both command properties default to null, so no command runs until one is bound.
        /// </summary>
        public static readonly BindableProperty CartItemIncrementCommandProperty = BindableProperty.Create(
        nameof(CartItemIncrementCommand), typeof(ICommand), typeof(ShoppingCartTemplate), null, BindingMode.TwoWay);

        /// <summary>
        /// Decrement command
        /// </summary>
        public ICommand CartItemDecrementCommand
        {
            get { return (ICommand)GetValue(CartItemDecrementCommandProperty); }
            set { SetValue(CartItemDecrementCommandProperty, value); }
        }

        public static readonly BindableProperty CartItemDecrementCommandProperty = BindableProperty.Create(
        nameof(CartItemDecrementCommand), typeof(ICommand), typeof(ShoppingCartTemplate), null, BindingMode.TwoWay);
    }
}
