using System;
using System.Windows.Input;
using FFImageLoading.Forms;
using FSMobileApp.ViewModels;
using FSMobileApp.Views.Templates;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    public partial class MaterialRequiredItemDetailsView : ContentView
    {
        /// <summary>
        /// Command exposed for binding by the page that hosts this view.
        /// </summary>
        public static readonly BindableProperty ImageTapCommandProperty =
            BindableProperty.Create(nameof(ImageTapCommand), typeof(ICommand), typeof(ContentView), null);

        public ICommand ImageTapCommand
        {
            get => (ICommand)GetValue(ImageTapCommandProperty);
            set => SetValue(ImageTapCommandProperty, value);
        }

        private const int maxQuantityBound = 9999;

        private Style decrementRequiredBtnStyle;
        /// <summary>
        /// Raises a change notification so XAML bindings pick up the new style as the quantity
        /// moves across a limit.
        /// </summary>
        public Style DecrementRequiredBtnStyle
        {
            get => decrementRequiredBtnStyle;
            set
            {
                decrementRequiredBtnStyle = value;
                OnPropertyChanged(nameof(DecrementRequiredBtnStyle));
            }
        }

        private Style incrementRequiredBtnStyle;
        public Style IncrementRequiredBtnStyle
        {
            get => incrementRequiredBtnStyle;
            set
            {
                incrementRequiredBtnStyle = value;
                OnPropertyChanged(nameof(IncrementRequiredBtnStyle));
            }
        }

        private Style decrementIssueBtnStyle;
        public Style DecrementIssueBtnStyle
        {
            get => decrementIssueBtnStyle;
            set
            {
                decrementIssueBtnStyle = value;
                OnPropertyChanged(nameof(DecrementIssueBtnStyle));
            }
        }

        private Style incrementIssueBtnStyle;
        public Style IncrementIssueBtnStyle
        {
            get => incrementIssueBtnStyle;
            set
            {
                incrementIssueBtnStyle = value;
                OnPropertyChanged(nameof(IncrementIssueBtnStyle));
            }
        }

        public MaterialRequiredItemDetailsView()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The delete popup and inner grid follow the width the view is given on each layout
            // pass.
            DeletePopupContainer.ChangeWidth = width;
            GridInnerLayout.WidthRequest = width;
        }

        private void OnQuantityRequiredTextChanged(object sender, TextChangedEventArgs e)
        {
            SetDecrementRequiredBtnStyle();
            SetIncrementRequiredBtnStyle();

            // The button styles are refreshed before this early return, so they also follow the
            // first value set by the binding, which arrives with a null old text.
            if (e.NewTextValue == null || e.OldTextValue == null)
                return;

            if (!string.IsNullOrEmpty(e.NewTextValue) && this.BindingContext is MaterialRequiredItemViewModel)
            {
                decimal enteredValue = default;

                // Text longer than four characters loses its last character, so "99999" becomes
                // "9999" and "12.34" becomes "12.3". The handler is detached while Text is
                // rewritten so that write does not re-enter it.
                if (e.NewTextValue.Length > 4)
                {
                    QuantityReq.TextChanged -= OnQuantityRequiredTextChanged;
                    decimal.TryParse(e.NewTextValue.Remove(e.NewTextValue.Length - 1, 1),
                        out enteredValue);
                    QuantityReq.Text = Convert.ToString(enteredValue);
                    QuantityReq.TextChanged += OnQuantityRequiredTextChanged;
                    return;
                }

                bool isDecimal = decimal.TryParse(e.NewTextValue, out decimal decimalValue);
                // A minus sign is dropped, so "-5" is rewritten as "5".
                decimalValue = Math.Abs(decimalValue);

                // Text that is not a number loses its last character, so "12a" becomes "12". If
                // that still does not parse, the field falls back to 0.
                if (isDecimal is false && string.IsNullOrEmpty(e.NewTextValue) is false)
                {
                    decimal.TryParse(e.NewTextValue.Remove(e.NewTextValue.Length - 1, 1),
                        out enteredValue);
                }

                // Writing Text here re-enters this handler with the cleaned value, which then
                // parses to itself.
                QuantityReq.Text = isDecimal ? Convert.ToString(decimalValue) : Convert.ToString(enteredValue);
            }
        }

        private void DecreaseRequiredQty(object sender, EventArgs e)
        {
            int lowerBond = 0;
            // Text that is not a whole number, such as "2.5", reads as 0 here. Decreasing then
            // does nothing and increasing gives 1.
            int.TryParse(QuantityReq.Text, out int result);

            if (result > lowerBond)
            {
                result--;
                QuantityReq.Text = Convert.ToString(result);
            }
        }

        private void IncreaseRequiredQty(object sender, EventArgs e)
        {
            int.TryParse(QuantityReq.Text, out int result);

            // 9999 is the upper limit for the plus button. Typed input is held to four characters
            // by the text handler.
            if (result < maxQuantityBound)
            {
                result++;
                QuantityReq.Text = Convert.ToString(result);
            }
        }

        private void SetDecrementRequiredBtnStyle()
        {
            decimal.TryParse(QuantityReq.Text, out decimal quantity);
            // The minus button looks enabled only above 0 and the plus button only below 9999.
            bool enable = quantity > decimal.Zero;
            DecrementRequiredBtnStyle = enable
                ? (Style)Application.Current.Resources["DecrementBtnEnableStyle"]
                : (Style)Application.Current.Resources["DecrementBtnDisableStyle"];
        }

        private void SetIncrementRequiredBtnStyle()
        {
            decimal.TryParse(QuantityReq.Text, out decimal quantity);
            bool enable = quantity < maxQuantityBound;

            IncrementRequiredBtnStyle = !enable
                ? (Style)Application.Current.Resources["IncrementBtnDisableStyle"]
                : (Style)Application.Current.Resources["IncrementBtnEnableStyle"];
        }

        /// <summary>
        /// Applies the same rules as the required quantity handler to the issued quantity field.
        /// </summary>
        private void OnQuantityIssueTextChanged(object sender, TextChangedEventArgs e)
        {
            SetDecrementIssueBtnStyle();
            SetIncrementIssueBtnStyle();

            if (e.NewTextValue == null || e.OldTextValue == null)
                return;

            if (!string.IsNullOrEmpty(e.NewTextValue) && this.BindingContext is MaterialRequiredItemViewModel)
            {
                decimal enteredValue = default;

                if (e.NewTextValue.Length > 4)
                {
                    QuantityIssue.TextChanged -= OnQuantityIssueTextChanged;
                    decimal.TryParse(e.NewTextValue.Remove(e.NewTextValue.Length - 1, 1),
                        out enteredValue);
                    QuantityIssue.Text = Convert.ToString(enteredValue);
                    QuantityIssue.TextChanged += OnQuantityIssueTextChanged;
                    return;
                }

                bool isDecimal = decimal.TryParse(e.NewTextValue, out decimal decimalValue);
                decimalValue = Math.Abs(decimalValue);

                if (isDecimal is false && string.IsNullOrEmpty(e.NewTextValue) is false)
                {
                    decimal.TryParse(e.NewTextValue.Remove(e.NewTextValue.Length - 1, 1),
                        out enteredValue);
                }

                QuantityIssue.Text = isDecimal ? Convert.ToString(decimalValue) : Convert.ToString(enteredValue);
            }
        }

        private void DecreaseIssueQty(object sender, EventArgs e)
        {
            int lowerBond = 0;
            int.TryParse(QuantityIssue.Text, out int result);

            if (result > lowerBond)
            {
                result--;
                QuantityIssue.Text = Convert.ToString(result);
            }
        }

        private void IncreaseIssueQty(object sender, EventArgs e)
        {
            int.TryParse(QuantityIssue.Text, out int result);

            if (result < maxQuantityBound)
            {
                result++;
                QuantityIssue.Text = Convert.ToString(result);
            }
        }

        private void SetDecrementIssueBtnStyle()
        {
            // A value that is not a whole number, such as "2.5", reads as 0 here, so the minus
            // button shows as disabled.
            int.TryParse(QuantityIssue.Text, out int quantity);
            bool enable = quantity > 0;
            DecrementIssueBtnStyle = enable
                ? (Style)Application.Current.Resources["DecrementBtnEnableStyle"]
                : (Style)Application.Current.Resources["DecrementBtnDisableStyle"];
        }

        private void SetIncrementIssueBtnStyle()
        {
            int.TryParse(QuantityIssue.Text, out int quantity);
            bool enable = quantity < maxQuantityBound;

            IncrementIssueBtnStyle = !enable
                ? (Style)Application.Current.Resources["IncrementBtnDisableStyle"]
                : (Style)Application.Current.Resources["IncrementBtnEnableStyle"];
        }
    }
}
