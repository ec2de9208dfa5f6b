using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Localization;
using FSMobileApp.Models;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceItemDetailView : ContentView
    {
        /// <summary>
        /// Inclusive upper limit for stepping. The increment style switches to disabled at or above
        /// it.
        /// </summary>
        private const int maxQuantityBound = 9999;
        private const string NormalFormat = "{0:N}";
        private const string PriceFormat = "{0:C}";
        private Style decrementBtnStyle;
        private Style incrementBtnStyle;

        public static readonly BindableProperty ImageTapCommandProperty = BindableProperty.Create(
            nameof(ImageTapCommand),
            typeof(ICommand),
            typeof(ServiceItemDetailView));

        public ICommand ImageTapCommand
        {
            get => (ICommand)GetValue(ImageTapCommandProperty);
            set => SetValue(ImageTapCommandProperty, value);
        }

        public Style DecrementBtnStyle
        {
            get => decrementBtnStyle;
            set
            {
                decrementBtnStyle = value;
                OnPropertyChanged(nameof(DecrementBtnStyle));
            }
        }

        public Style IncrementBtnStyle
        {
            get => incrementBtnStyle;
            set
            {
                incrementBtnStyle = value;
                OnPropertyChanged(nameof(IncrementBtnStyle));
            }
        }

        public ServiceItemDetailView()
        {
            InitializeComponent();
            QuantityEntry.TextChanged += OnQuantityTextChanged;
            priceEntry.Focused += OnPriceFocused;
            priceEntry.Unfocused += OnPriceUnFocused;

            // Formatting waits a fixed time after a new binding context: 1000 ms on iOS and 800 ms
            // elsewhere.
            this.BindingContextChanged += async (sender, e) =>
            {
                await Task.Delay(Device.RuntimePlatform == Device.iOS ? 1000 : 800);
                FormatPrice(PriceFormat);
            };

            QuantityEntry.Unfocused += Handle_QuantityUnfocused;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The delete popup and the inner grid follow the allocated width of this view.
            DeletePopupContainer.ChangeWidth = width;
            GridInnerLayout.WidthRequest = width;
        }

        private void Price_SizeChanged(object sender, EventArgs e)
        {
            FormatPrice(PriceFormat);
        }

        private void FormatPrice(string formatType)
        {
            if (BindingContext is ServiceItemViewModel vm)
            {
                // Detach the text handler so writing the formatted text below is not re-validated
                // as user input. OnPriceTextChanged is attached only here, so it stays inactive
                // until the first format.
                priceEntry.TextChanged -= OnPriceTextChanged;

                // If WorkTicketItemDetail is null, string.Format renders the null argument as an
                // empty string.
                string formattedPrice = string.Format(formatType, vm.WorkTicketItemDetail?.ActualSellingPrice);

                // The "N" format adds group separators, so they are stripped for editing. For
                // example, 1234.5 becomes "1,234.50" and then "1234.50".
                if (formattedPrice.Contains(",") && formatType == NormalFormat)
                {
                    formattedPrice = formattedPrice.Replace(",", string.Empty);
                }

                priceEntry.Text = formattedPrice;

                priceEntry.TextChanged += OnPriceTextChanged;
            }
        }

        private void Handle_QuantityUnfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(QuantityEntry.Text))
            {
                // Setting "0" raises TextChanged, which refreshes the button styles and may
                // broadcast the quantity.
                QuantityEntry.Text = "0";
            }
        }

        private void OnQuantityTextChanged(object sender, TextChangedEventArgs e)
        {
            // Detach while validating, because the validation may rewrite the text and would
            // otherwise re-enter this handler.
            QuantityEntry.TextChanged -= OnQuantityTextChanged;

            if (sender is MaterialEntry quantityEntry)
            {
                quantityEntry.ToValidateQtyMaxLengthWithoutDecimal(10000m);
            }

            SetDecrementBtnStyle();
            SetIncrementBtnStyle();

            if (!string.IsNullOrEmpty(QuantityEntry.Text) && BindingContext is ServiceItemViewModel vm)
            {
                // The quantity change is not broadcast during initial navigation or when arriving
                // from pricebook search. Empty text never sends it.
                if (!ServiceItemViewModel.IsNavigateInitial && !vm.IsNavigateFromPricebookSearch)
                {
                    MessagingCenter.Send<ServiceItemDetailView, WorkTicketItem>(this, "UpdateRequiredQty", vm.WorkTicketItemDetail);
                }
            }

            QuantityEntry.TextChanged += OnQuantityTextChanged;
        }

        private void OnPriceFocused(object sender, FocusEventArgs e)
        {
            // While the price is being edited, it is shown as a plain number without a currency
            // symbol.
            FormatPrice(NormalFormat);
        }

        private void OnPriceUnFocused(object sender, FocusEventArgs e)
        {
            FormatPrice(PriceFormat);
        }

        private void OnPriceTextChanged(object sender, TextChangedEventArgs e)
        {
            // Handling because we cannot disable MaterialEntry through binding so need to write code behind  
            if (!priceEntry.IsEnabled)
            {
                return;
            }

            priceEntry.TextChanged -= OnPriceTextChanged;

            if (!string.IsNullOrEmpty(priceEntry.Text))
            {
                priceEntry.ToValidateMaxLength(100000m, 2);
                if (Device.RuntimePlatform == Device.iOS)
                {
                    priceEntry.ToNotAllowedNegative(100000m);
                } 
            }
            else
            {
                if (BindingContext is ServiceItemViewModel vm)
                {
                    // An emptied price field resets the model price to 0.
                    vm.WorkTicketItemDetail.ActualSellingPrice = 0;
                }
            }

            priceEntry.TextChanged += OnPriceTextChanged;
        }

        private void OnPlusButtonClicked(object sender, TextChangedEventArgs e)
        {
            // Handling because we cannot disable MaterialEntry through binding so need to write code behind  
            if (!priceEntry.IsEnabled)
            {
                return;
            }

            priceEntry.TextChanged -= OnPriceTextChanged;
            priceEntry.ToValidateMaxLength(100000m, 2);
            priceEntry.TextChanged += OnPriceTextChanged;
        }

        private void IncreaseQtyCommand(object sender, EventArgs e)
        {
            // A failed parse leaves 0, so empty or non-numeric text steps up to 1.
            int.TryParse(QuantityEntry.Text, out int currentValue);

            if (currentValue < maxQuantityBound)
            {
                currentValue++;
                QuantityEntry.Text = Convert.ToString(currentValue);
            }
        }

        private void DecreaseQtyCommand(object sender, EventArgs e)
        {
            int minQuantityBound = 0;
            // A failed parse leaves 0, which is not above the bound, so the text is left
            // unchanged.
            int.TryParse(QuantityEntry.Text, out int currentValue);

            if (BindingContext is ServiceItemViewModel vm && !vm.ShowDeleteButton)
            {
                minQuantityBound = 0;
            }

            if (currentValue > minQuantityBound)
            {
                currentValue--;
                QuantityEntry.Text = Convert.ToString(currentValue);
            }
        }

        private void SetDecrementBtnStyle()
        {
            int.TryParse(QuantityEntry.Text, out int number);
            // Text that is empty or cannot be parsed counts as 0, so the decrement button shows as
            // disabled.
            bool isEnable = number > 0;
            DecrementBtnStyle = isEnable ? (Style)Application.Current.Resources["DecrementBtnEnableStyle"] : (Style)Application.Current.Resources["DecrementBtnDisableStyle"];
        }

        private void SetIncrementBtnStyle()
        {
            int.TryParse(QuantityEntry.Text, out int number);
            IncrementBtnStyle = number >= maxQuantityBound ? (Style)Application.Current.Resources["IncrementBtnDisableStyle"] : (Style)Application.Current.Resources["IncrementBtnEnableStyle"];
        }
    }
}
