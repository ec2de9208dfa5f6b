/*
 * Shows one service agreement item, with a price entry and a quantity stepper, and expects a
 * ServiceAgreementItemViewModel as its binding context. The price entry shows currency while it is
 * idle and a plain number while it has focus. Each reformat or validation detaches
 * OnPriceTextChanged first so its own text edits don't re-enter the handler. Quantity stays
 * between 0 and maxQuantityBound through the plus and minus handlers and the text-changed check.
 * The stepper button styles are swapped from application resources after every quantity change.
 */
using System;
using System.Windows.Input;
using FSMobileApp.Extension;
using FSMobileApp.ViewModels;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using FSMobileApp.Renderer;
using Telerik.XamarinForms.Input;
using Xamarin.Forms.Shapes;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceAgreementItemDetailView : ContentView
    {
        /// <summary>
        /// Bindable so XAML can supply the command for image taps; it defaults to null.
        /// </summary>
        public static readonly BindableProperty ImageTapCommandProperty =
           BindableProperty.Create(nameof(ImageTapCommand), typeof(ICommand), typeof(ServiceAgreementItemDetailView), null);

        public ICommand ImageTapCommand
        {
            get { return (ICommand)GetValue(ImageTapCommandProperty); }
            set { SetValue(ImageTapCommandProperty, value); }
        }
        /// <summary>
        /// Upper limit of the quantity stepper, so the quantity runs from 0 to 1.
        /// </summary>
        private const int maxQuantityBound = 1;
        /// <summary>
        /// Grouped number with two decimals; FormatPrice strips its commas for editing.
        /// </summary>
        private const string NormalFormat = "{0:N}";
        private const string PriceFormat = "{0:C}";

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
                // Raising the change lets XAML bindings on this style pick up the new value.
                this.OnPropertyChanged(nameof(DecrementBtnStyle));
            }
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
                this.OnPropertyChanged(nameof(IncrementBtnStyle));
            }
        }

        #region Constructors
        public ServiceAgreementItemDetailView()
        {
            InitializeComponent();

            // Each new view model reformats the price as currency.
            this.BindingContextChanged += (sender, e) =>
            {
                FormatPrice(PriceFormat);
            };

            priceEntry.TextChanged += OnPriceTextChanged;
            priceEntry.Focused += OnPriceFocused;
            priceEntry.Unfocused += OnPriceUnFocused;
            priceEntry.SizeChanged += Price_SizeChanged;
            QuantityEntry.Unfocused += Handle_QuantityUnfocused;
        }
        #endregion

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Keeps the delete popup as wide as this view.
            this.DeletePopupContainer.ChangeWidth = width;
        }

        private void Price_SizeChanged(object sender, EventArgs e)
        {
            FormatPrice(PriceFormat);
        }

        //This method is for change format view in Entry Control
        private void FormatPrice(string formatType)
        {
            // Any other binding context leaves the entry untouched.
            if (this.BindingContext is ServiceAgreementItemViewModel serviceAgreementItem)
            {
                // Without detaching, setting Text would run the validation in OnPriceTextChanged
                // on formatted text.
                this.priceEntry.TextChanged -= OnPriceTextChanged;
                // A null detail or null price formats as an empty string.
                string textVal = string.Format(formatType, serviceAgreementItem.WorkTicketItemDetail?.Price);
                // For example, 1234.5 in a culture that groups with commas gives "1,234.50", which
                // becomes "1234.50". Currency text keeps its grouping.
                if (textVal.Contains(",") && formatType == NormalFormat)
                {
                    textVal = textVal.Replace(",", "");
                }

                priceEntry.Text = textVal;
                this.priceEntry.TextChanged += OnPriceTextChanged;
            }
        }

        // method is for to do when quantity is unfocused
        private void Handle_QuantityUnfocused(object sender, FocusEventArgs e)
        {
            // An empty quantity becomes "0" when focus leaves.
            if (string.IsNullOrEmpty(QuantityEntry.Text))
            {
                QuantityEntry.Text = "0";
            }
        }
        //method is for to change quantity as per user trigger the event for quantity
        private void OnQuantityTextChanged(object sender, TextChangedEventArgs e)
        {
            // Styles are set before the bound check, and clearing the text raises this event
            // again, so the styles then follow the empty value.
            SetDecrementBtnStyle();
            SetIncrementBtnStyle();
            if (!string.IsNullOrEmpty(QuantityEntry.Text))
            {
                if (this.BindingContext is ServiceAgreementItemViewModel serviceAgreementItem)
                {
                    if (serviceAgreementItem.WorkTicketItemDetail.ItemType == Models.Ticket.WorkTicketItemType.ServiceAgreement)
                    {
                        // Text that won't parse counts as 0 and is kept. "2" is cleared to "", and
                        // leaving the field then turns it into "0".
                        int.TryParse(QuantityEntry.Text, out int quantity);
                        if (quantity > maxQuantityBound)
                        {
                            QuantityEntry.Text = "";
                        }
                    }
                }
            }
        }
        //Method is for to make as NormalFormat when user focuses on Price entry
        private void OnPriceFocused(object sender, FocusEventArgs e)
        {
            FormatPrice(NormalFormat);
        }
        //Method is for to  make as Currency when user unfocuses on Price entry
        private void OnPriceUnFocused(object sender, FocusEventArgs e)
        {
            FormatPrice(PriceFormat);
        }
        //Method is for to check whether the Price entry is valid or not
        private void OnPriceTextChanged(object sender, TextChangedEventArgs e)
        {
            // A disabled entry is not validated.
            if (!priceEntry.IsEnabled)
            {
                return;
            }
            // Detached so edits made by the extension checks don't call this handler again.
            this.priceEntry.TextChanged -= OnPriceTextChanged;
            if (!string.IsNullOrEmpty(priceEntry.Text))
            {
                // On iOS, a second check for negative values also runs with the same limit.
                priceEntry.ToValidateMaxLength(100000, 2);
                if (Device.RuntimePlatform == Device.iOS)
                {
                    priceEntry.ToNotAllowedNegative(100000);
                }
            }
            this.priceEntry.TextChanged += OnPriceTextChanged;
        }
        //Method is for to events on Task Plus button Press method
        private void OnPlusButtonClicked(object sender, TextChangedEventArgs e)
        {
            if (!priceEntry.IsEnabled)
            {
                return;
            }
            // Unlike OnPriceTextChanged, this runs the length check even when the text is empty.
            this.priceEntry.TextChanged -= OnPriceTextChanged;
            priceEntry.ToValidateMaxLength(100000, 2);
            this.priceEntry.TextChanged += OnPriceTextChanged;
        }
        //Method is for to Increase Quantity in Entry  by clicking plus button
        private void IncreaseQtyCommand(object sender, EventArgs e)
        {
            // Unparsable or empty text counts as 0, so "" becomes "1"; at 1 nothing changes.
            int.TryParse(QuantityEntry.Text, out int quantity);
            if (quantity < maxQuantityBound)
            {
                quantity += 1;
                QuantityEntry.Text = Convert.ToString(quantity);
            }
        }
        //method is for to decrease Quantity in Entry by clicking minus button
        private void DecreaseQtyCommand(object sender, EventArgs e)
        {
            int _minValue = 0;
            int.TryParse(QuantityEntry.Text, out int quantity);
            // Stops at 0, so "1" becomes "0" and "0" stays.
            if (quantity > _minValue)
            {
                quantity -= 1;
                QuantityEntry.Text = Convert.ToString(quantity);
            }
        }
        //Method is for to set the minus key button style presets
        private void SetDecrementBtnStyle()
        {
            int.TryParse(QuantityEntry.Text, out int QuantityText);
            // Unparsable text parses as 0, which selects the disabled minus style.
            bool isEnabled = QuantityText > 0;
            DecrementBtnStyle = isEnabled ? (Style)Application.Current.Resources["DecrementBtnEnableStyle"] : (Style)Application.Current.Resources["DecrementBtnDisableStyle"];
        }
        //Method is for to set the Plus key button style presets
        private void SetIncrementBtnStyle()
        {
            int.TryParse(QuantityEntry.Text, out int QuantityText);
            // Quantity 1 or more selects the disabled plus style, matching the limit in
            // IncreaseQtyCommand.
            IncrementBtnStyle = (QuantityText >= maxQuantityBound) ? (Style)Application.Current.Resources["IncrementBtnDisableStyle"] : (Style)Application.Current.Resources["IncrementBtnEnableStyle"];
        }
    }
}
