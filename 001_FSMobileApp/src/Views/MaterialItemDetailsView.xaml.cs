using System;
using System.Threading.Tasks;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels;
using FSMobileApp.Extension;
using Xamarin.Forms;
using System.Windows.Input;
using Telerik.XamarinForms.Primitives;
using FSMobileApp.Models.Ticket;

namespace FSMobileApp.Views
{
    public partial class MaterialItemDetailsView : ContentView
    {
        private const int maxQuantityBound = 9999;

        private const string NormalFormat = "{0:N}";
        private const string PriceFormat = "{0:C}";

        public static readonly BindableProperty ImageTapCommandProperty = BindableProperty.Create(propertyName: "ImageTapCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(MaterialItemDetailsView),
            defaultValue: null, propertyChanged: ImageTapChangeCompleted);

        private Style decrementBtnStyle;

        public Style DecrementBtnStyle
        {
            get
            {
                return decrementBtnStyle;
            }
            set
            {
                decrementBtnStyle = value;
                OnPropertyChanged("DecrementBtnStyle");
            }
        }

        public ICommand ImageTapCommand
        {
            get => (ICommand)GetValue(ImageTapCommandProperty);
            set => SetValue(ImageTapCommandProperty, value);
        }

        private Style incrementBtnStyle;

        public Style IncrementBtnStyle
        {
            get
            {
                return incrementBtnStyle;
            }
            set
            {
                incrementBtnStyle = value;
                OnPropertyChanged("IncrementBtnStyle");
            }
        }

        public MaterialItemDetailsView()
        {
            InitializeComponent();
            QuantityEntry.TextChanged += OnQuantityTextChanged;
            priceEntry.Focused += OnPriceFocused;
            priceEntry.Unfocused += OnPriceUnFocused;
            // On every binding context change, the price is reformatted as currency after a fixed
            // wait: 1000 ms on iOS and 800 ms elsewhere.
            BindingContextChanged += async (sender, e) =>
            {
                await Task.Delay(Device.RuntimePlatform == Device.iOS ? 1000 : 800);
                FormatPrice(PriceFormat);
            };
            QuantityEntry.Unfocused += Handle_QuantityUnfocused;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            deleteTemaplate.ChangeWidth = width;
            GridInnerLayout.WidthRequest = width;
        }

        private void Price_SizeChanged(object sender, EventArgs e)
        {
            FormatPrice(PriceFormat);
        }

        private void FormatPrice(string formatType)
        {
            var viewModel = BindingContext as MaterialItemViewModel;
            if (viewModel != null)
            {
                // Detach while writing the text, so that setting the text here does not re-run
                // OnPriceTextChanged and its validation.
                priceEntry.TextChanged -= OnPriceTextChanged;
                // If WorkTicketItemDetail is null, the argument formats as an empty string and the
                // entry is cleared.
                string priceValue = string.Format(formatType, viewModel.WorkTicketItemDetail?.ActualSellingPrice);
                // The "N" format adds group separators and two decimals, e.g. 1234.5 becomes
                // "1,234.50". Commas are removed only for the editing format, leaving "1234.50" to
                // type into.
                if (priceValue.Contains(",") && formatType == NormalFormat)
                {
                    priceValue = priceValue.Replace(",", "");
                }
                priceEntry.Text = priceValue;
                priceEntry.TextChanged += OnPriceTextChanged;
            }
        }
        void Handle_QuantityUnfocused(object sender, FocusEventArgs e)
        {
            // An emptied quantity becomes "0" on leaving the field. That fires TextChanged, which
            // restyles the buttons and broadcasts.
            if (string.IsNullOrEmpty(QuantityEntry.Text))
            {
                QuantityEntry.Text = "0";
            }
        }

        private void OnQuantityTextChanged(object sender, TextChangedEventArgs e)
        {
            // Detach so the length check, which may rewrite the text, does not call this handler
            // again.
            QuantityEntry.TextChanged -= OnQuantityTextChanged;

            if (sender is MaterialEntry entryCtr)
            {
                entryCtr.ToValidateQtyMaxLengthWithoutDecimal(10000);
            }

            SetDecrementBtnStyle();
            SetIncrementBtnStyle();

            var viewModel = BindingContext as MaterialItemViewModel;

            if (viewModel != null)
            {
                // Broadcast on every quantity text change, whether typed, from the plus or minus
                // buttons, or from the empty-to-"0" reset.
                MessagingCenter.Send<MaterialItemDetailsView, WorkTicketItem>(this, "UpdateRequiredQty", viewModel.WorkTicketItemDetail);
            }

            QuantityEntry.TextChanged += OnQuantityTextChanged;
        }

        private void OnPriceFocused(object sender, FocusEventArgs e)
        {
            FormatPrice(NormalFormat);
        }

        private void OnPriceUnFocused(object sender, FocusEventArgs e)
        {
            FormatPrice(PriceFormat);
        }

        private void OnPriceTextChanged(object sender, TextChangedEventArgs e)
        {
            // A disabled price entry skips validation and never resets the model price.
            if (!priceEntry.IsEnabled)
            {
                return;
            }
            priceEntry.TextChanged -= OnPriceTextChanged;
            if (!string.IsNullOrEmpty(priceEntry.Text))
            {
                priceEntry.ToValidateMaxLength(100000, 2);
                if (Device.RuntimePlatform == Device.iOS)
                {
                    priceEntry.ToNotAllowedNegative(100000);
                }
            }
            else
            {
                var viewModel = BindingContext as MaterialItemViewModel;
                if (viewModel != null)
                {
                    // A cleared price sets the model price to 0 straight away.
                    viewModel.WorkTicketItemDetail.ActualSellingPrice = 0;
                }
            }
            priceEntry.TextChanged += OnPriceTextChanged;
        }

        private void OnPlusButtonClicked(object sender, TextChangedEventArgs e)
        {
            if (!priceEntry.IsEnabled)
            {
                return;
            }
            priceEntry.TextChanged -= OnPriceTextChanged;

            priceEntry.ToValidateMaxLength(100000, 2);

            priceEntry.TextChanged += OnPriceTextChanged;
        }
        private void IncreaseQtyCommand(object sender, EventArgs e)
        {
            // Empty or unparsable text counts as 0, so plus gives 1. The button stops at
            // maxQuantityBound (9999).
            int.TryParse(QuantityEntry.Text, out int number);
            if (number < maxQuantityBound)
            {
                number += 1;
                QuantityEntry.Text = Convert.ToString(number);
            }
        }

        private void DecreaseQtyCommand(object sender, EventArgs e)
        {
            var minQty = 0;
            // Empty or unparsable text counts as 0, so minus does nothing.
            int.TryParse(QuantityEntry.Text, out int number);
            var viewModel = BindingContext as MaterialItemViewModel;
            if(viewModel != null && !viewModel.ShowDeleteButton)
            {
                minQty = 0;
            }
            if (number > minQty)
            {
                number -= 1;
                QuantityEntry.Text = Convert.ToString(number);
            }
        }

        void SetDecrementBtnStyle()
        {
            int.TryParse(QuantityEntry.Text, out int number);
            // These styles match the command bounds: minus is enabled only above 0, and plus only
            // below 9999.
            var isValid = number > 0 ? true : false;
            DecrementBtnStyle = isValid ? (Style)(Application.Current.Resources["DecrementBtnEnableStyle"]) : (Style)(Application.Current.Resources["DecrementBtnDisableStyle"]);
        }

        void SetIncrementBtnStyle()
        {
            int.TryParse(QuantityEntry.Text, out int number);
            IncrementBtnStyle = number < maxQuantityBound ? (Style)(Application.Current.Resources["IncrementBtnEnableStyle"]) : (Style)(Application.Current.Resources["IncrementBtnDisableStyle"]);
        }
    }
}
