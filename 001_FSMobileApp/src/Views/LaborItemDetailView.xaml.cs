using FSMobileApp.Extension;
using FSMobileApp.Models;
using FSMobileApp.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LaborItemDetailView : ContentView
    {
        private const int maxIntQuantityBound = 9999;
        Style decrementBtnStyle;
        public Style DecrementBtnStyle
        {
            get
            {
                return decrementBtnStyle;
            }
            set
            {
                decrementBtnStyle = value;
                // Raised so bindings on this style pick up the change.
                OnPropertyChanged(nameof(DecrementBtnStyle));
            }
        }

        Style incrementBtnStyle;
        public Style IncrementBtnStyle
        {
            get
            {
                return incrementBtnStyle;
            }
            set
            {
                incrementBtnStyle = value;
                OnPropertyChanged(nameof(IncrementBtnStyle));
            }
        }

        /// <summary>
        /// Used while the price is being edited; PriceFormat is used when it is not.
        /// </summary>
        private const string NormalFormat = "{0:N}";
        private const string PriceFormat = "{0:C}";

        public LaborItemDetailView()
        {
            InitializeComponent();
            QuantityEntry.TextChanged += QtyTextChanged;
            priceEntry.Focused += OnPriceFocused;
            priceEntry.Unfocused += OnPriceUnFocused;
            BindingContextChanged += async (sender, e) =>
            {
                // Formatting waits 1000 ms on iOS and 800 ms elsewhere, and only applies once
                // BindingContext is a LabourItemViewModel.
                await Task.Delay(Device.RuntimePlatform == Device.iOS ? 1000 : 800);
                FormatPrice(PriceFormat);
            };
            QuantityEntry.Unfocused += Handle_QuantityUnfocused;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Passes the allocated width on so the delete template and inner grid match the view.
            deleteTemaplate.ChangeWidth = width;
            GridInnerLayout.WidthRequest = width;
        }

        private void FormatPrice(string formatType)
        {
            if (BindingContext is LabourItemViewModel labourItemViewModel)
            {
                // Detached so setting Text here does not run the validation in OnPriceTextChanged;
                // it is reattached after the text is set.
                priceEntry.TextChanged -= OnPriceTextChanged;
                // Formats the view model's price, e.g. 1234.5 gives "1,234.50" with N and
                // "$1,234.50" with C under en-US; group separators follow the current culture.
                string mValue = string.Format(formatType, labourItemViewModel.WorkTicketItemDetail?.ActualSellingPrice);
                // Commas are stripped only for the editing format, so 1,234.50 is shown for
                // editing as 1234.50.
                if (mValue.Contains(",") && formatType == NormalFormat)
                {
                    mValue = mValue.Replace(",", "");
                }
                priceEntry.Text = mValue;
                priceEntry.TextChanged += OnPriceTextChanged;
            }
        }

        void OnPriceTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!priceEntry.IsEnabled)
            {
                return;
            }
            // Detached while the validation helpers run so any text they write does not re-enter
            // this handler.
            priceEntry.TextChanged -= OnPriceTextChanged;
            if (!string.IsNullOrEmpty(priceEntry.Text))
            {
                // Passes a bound of 100000 and 2 to the shared price validation.
                priceEntry.ToValidateMaxLength(100000m, 2);
                if (Device.RuntimePlatform == Device.iOS)
                {
                    priceEntry.ToNotAllowedNegative(100000m);
                }
            }
            else
            {
                if (BindingContext is LabourItemViewModel labourItemViewModel)
                {
                    // Clearing the price text sets the model's price to zero.
                    labourItemViewModel.WorkTicketItemDetail.ActualSellingPrice = decimal.Zero;
                }
            }
            priceEntry.TextChanged += OnPriceTextChanged;
        }

        void OnPriceFocused(object sender, FocusEventArgs e)
        {
            FormatPrice(NormalFormat);
        }

        void OnPriceUnFocused(object sender, FocusEventArgs e)
        {
            FormatPrice(PriceFormat);
        }

        private void Handle_QuantityUnfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(QuantityEntry.Text))
            {
                // An empty quantity becomes "0" when focus leaves, so the buttons and style checks
                // parse a number.
                QuantityEntry.Text = "0";
            }
        }

        private void QtyTextChanged(object sender, TextChangedEventArgs e)
        {
            // Detached so text written during validation does not re-enter this handler.
            QuantityEntry.TextChanged -= QtyTextChanged;
            if (sender is Renderer.MaterialEntry materialEntry)
            {
                materialEntry.ToValidateQtyMaxLength(10000m, 2);
            }
            // Both button styles are recomputed after every quantity change.
            SetDecrementBtnStyle();
            SetIncrementBtnStyle();
            QuantityEntry.TextChanged += QtyTextChanged;
        }

        private void IncreaseQtyClicked(object sender, EventArgs e)
        {
            // Only the integer part of a decimal quantity is used, so 12.5 steps up to 13 and the
            // fraction is dropped.
            if (QuantityEntry.Text.Contains("."))
            {
                int.TryParse(QuantityEntry.Text.Split('.')[0], out int intValue);
                // Capped at 9999: 9998 becomes 9999 and 9999 stays unchanged.
                if (intValue < maxIntQuantityBound)
                {
                    intValue += 1;
                    QuantityEntry.Text = Convert.ToString(intValue);
                }
                return;
            }
            else
            {
                // Text that does not parse counts as 0, so the first tap sets it to 1.
                int.TryParse(QuantityEntry.Text, out int intValue);
                if (intValue < maxIntQuantityBound)
                {
                    intValue += 1;
                    QuantityEntry.Text = Convert.ToString(intValue);
                    return;
                }
            }
        }

        private void DecreaseQtyClicked(object sender, EventArgs e)
        {
            // Only the integer part is used, so 12.5 steps down to 11.
            if (QuantityEntry.Text.Contains("."))
            {
                var arrQty = QuantityEntry.Text.Split('.');
                var minIntQuantityBound = 0;
                int.TryParse(arrQty[0], out int intValue);
                if (BindingContext is LabourItemViewModel labourItemViewModel)
                {
                    //If the initialQuantity is Zero, need to allow Quantity to be Zero
                    if (!labourItemViewModel.ShowDeleteButton)
                    {
                        minIntQuantityBound = 0;
                    }
                }
                // The floor is 0: 1 becomes 0 and 0 stays unchanged.
                if (intValue > minIntQuantityBound)
                {
                    intValue -= 1;
                    QuantityEntry.Text = Convert.ToString(intValue);
                }
                return;
            }
            else
            {
                int minIntQuantityBound = 0;
                int.TryParse(QuantityEntry.Text, out int intValue);
                if (BindingContext is LabourItemViewModel labourItemViewModel)
                {
                    //If the initialQuantity is Zero, need to allow Quantity to be Zero
                    if (!labourItemViewModel.ShowDeleteButton)
                    {
                        minIntQuantityBound = 0;
                    }
                }
                if (intValue > minIntQuantityBound)
                {
                    intValue -= 1;
                    QuantityEntry.Text = Convert.ToString(intValue);
                    return;
                }
            }
        }

        /// <summary>
        ///  This method will use to check the 'MinusBtn' should be enabled or disabled
        /// </summary>
        private void SetDecrementBtnStyle()
        {
            if (QuantityEntry.Text.Contains("."))
            {
                int.TryParse(QuantityEntry.Text.Split('.')[0], out int intValue);
                MinusBtn.Style = DecrementBtnStyle = intValue > -9999 ?
                                 (Style)Application.Current.Resources["DecrementBtnEnableStyle"] :
                                 (Style)Application.Current.Resources["DecrementBtnDisableStyle"];
            }

            else
            {
                int.TryParse(QuantityEntry.Text, out int intValue);
                // Whole-number quantities enable the minus button only above 0, matching the
                // decrement floor.
                var isMinus = intValue > 0;
                MinusBtn.Style = DecrementBtnStyle = isMinus ?
                                 (Style)Application.Current.Resources["DecrementBtnEnableStyle"] :
                                 (Style)Application.Current.Resources["DecrementBtnDisableStyle"];
            }
        }

        /// <summary>
        /// This method will use to check the 'PlusBtn' should be enabled or disabled
        /// </summary>
        private void SetIncrementBtnStyle()
        {
            if (QuantityEntry.Text.Contains("."))
            {
                int.TryParse(QuantityEntry.Text.Split('.')[0], out int intValue);
                // Enabled below 9999, the same cap IncreaseQtyClicked enforces.
                PlusBtn.Style = IncrementBtnStyle = intValue < maxIntQuantityBound ?
                                                   (Style)Application.Current.Resources["IncrementBtnEnableStyle"] :
                                                   (Style)Application.Current.Resources["IncrementBtnDisableStyle"];
            }
            else
            {
                int.TryParse(QuantityEntry.Text, out int intValue);
                PlusBtn.Style = IncrementBtnStyle = intValue < maxIntQuantityBound ?
                                                    (Style)Application.Current.Resources["IncrementBtnEnableStyle"] :
                                                    (Style)Application.Current.Resources["IncrementBtnDisableStyle"];
            }
        }
    }
}
