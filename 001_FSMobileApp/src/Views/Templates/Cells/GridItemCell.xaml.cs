using System;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using FSMobileApp;
using FSMobileApp.Services.Interfaces;
using System.Windows.Input;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Features.Ticket.Parts;

namespace FSMobileApp.Views.Templates.Cells
{
    public partial class GridItemCell : ContentView
    {
        /// <summary>
        /// Quantity cell bound to a PriceBookLineItem. Service agreement lines take 0 or 1,
        /// material lines take decimals, and all other types take whole numbers.
        /// </summary>
        private const int maxQuantityBound = 9999;
        private const int maxLaborQuantityBound = 9999;
        private const int maxServiceAgreementQuantityBound = 1;

        /// <summary>
        /// Codes compared with Item.ItemType. Any type that is neither code is handled as a
        /// whole-number line.
        /// </summary>
        private const int serviceAgreementItemType = 4;
        private const int materialItemType = 2;

        public ICommand DetailCommand
        {
            get { return (ICommand)GetValue(DetailCommandProperty); }
            set { SetValue(DetailCommandProperty, value); }
        }
        public event EventHandler TextChanged;
        public ICommand TextChangedCommand
        {
            get { return (ICommand)GetValue(TextChangedCommandProperty); }
            set { SetValue(TextChangedCommandProperty, value); }
        }

        public ICommand TextFocusedCommand
        {
            get { return (ICommand)GetValue(TextFocusedCommandProperty); }
            set { SetValue(TextFocusedCommandProperty, value); }
        }

        static void OnCommandPropertyChanged(BindableObject bindable, ICommand oldValue, ICommand newValue)
        {
            var view = bindable as GridItemCell;

            if (view == null)
                return;

            view.OnCommandChanged();
        }

        void OnCommandChanged()
        {
            OnPropertyChanged(propertyName: nameof(TextChangedCommand));
        }

        public GridItemCell()
        {
            InitializeComponent();
            // Removing before adding keeps exactly one subscription per event.
            QuantityEty.Focused -= EntryFocused;
            QuantityEty.Focused += EntryFocused;
            QuantityEty.TextChanged -= OnTextChanged;
            QuantityEty.TextChanged += OnTextChanged;
        }
        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Events with a null old or new text are ignored, so neither quantity nor selection
            // changes for them.
            if (e == null || e?.NewTextValue == null || e?.OldTextValue == null)
                return;

            // Detached while QuantityValue is written so that a resulting text update cannot
            // re-enter this handler. Every exit below must reattach it.
            QuantityEty.TextChanged -= OnTextChanged;
            PriceBookLineItem bindingContext = this.BindingContext as PriceBookLineItem;
            if (bindingContext != null && bindingContext.Item.ItemType == serviceAgreementItemType)
            {
                int numbervalue = 0;
                // A second character is discarded. With "1" shown, typing 5 gives "15", which is
                // stored as 1. This path returns without updating selection or notifying the
                // command.
                if (e.NewTextValue.Length > 1)
                {
                    int.TryParse(e.NewTextValue.Remove(e.NewTextValue.Length - 1, 1), out numbervalue);
                    bindingContext.Item.QuantityValue = numbervalue;
                    QuantityEty.TextChanged += OnTextChanged;
                    return;
                }
                bool isInt = int.TryParse(e.NewTextValue, out int parsedValue);
                // A single non-numeric character trims to an empty string, which leaves the
                // quantity at 0.
                if (!isInt && !string.IsNullOrEmpty(e.NewTextValue))
                {
                    int.TryParse(e.NewTextValue.Remove(e.NewTextValue.Length - 1, 1), out numbervalue);
                }
                // A single digit above 1 is stored as 0, so only 0 and 1 stick.
                if (parsedValue > 1)
                {
                    parsedValue = 0;
                }
                bindingContext.Item.QuantityValue = isInt ? parsedValue : numbervalue;
            }
            else if (bindingContext != null && bindingContext.Item.ItemType != materialItemType)
            {
                int numbervalue = 0;
                // A fifth character is discarded, so "12345" is stored as 1234. This path also
                // skips selection and the command.
                if (e.NewTextValue.Length > 4)
                {
                    int.TryParse(e.NewTextValue.Remove(e.NewTextValue.Length - 1, 1), out numbervalue);
                    bindingContext.Item.QuantityValue = numbervalue;
                    QuantityEty.TextChanged += OnTextChanged;
                    return;
                }
                // A trailing non-digit is dropped, so "12a" is stored as 12.
                bool isInt = int.TryParse(e.NewTextValue, out numbervalue);
                if (!isInt && !string.IsNullOrEmpty(e.NewTextValue))
                {
                    int.TryParse(e.NewTextValue.Remove(e.NewTextValue.Length - 1, 1), out numbervalue);
                }
                bindingContext.Item.QuantityValue = isInt ? numbervalue : numbervalue;

            }
            // Material lines reach here with their text unparsed.
            SetTextChanged(sender, e);
            QuantityEty.TextChanged += OnTextChanged;
        }

        private void SetTextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the text deselects the line, and any other change selects it. Both notify
            // TextChangedCommand with the line.
            if (string.IsNullOrEmpty(e?.NewTextValue))
            {
                if (this.BindingContext is PriceBookLineItem)
                {
                    (this.BindingContext as PriceBookLineItem).Item.IsSelected = false;
                    TextChangedCommand?.Execute((this.BindingContext as PriceBookLineItem));
                }
            }
            else if (!e.NewTextValue.Equals(e.OldTextValue))
            {
                if (this.BindingContext is PriceBookLineItem)
                {
                    (this.BindingContext as PriceBookLineItem).Item.IsSelected = true;
                    TextChangedCommand?.Execute((this.BindingContext as PriceBookLineItem));
                }
            }
        }

        private void EntryFocused(object sender, FocusEventArgs e)
        {
            // Only an empty entry triggers TextFocusedCommand.
            if (string.IsNullOrEmpty(QuantityEty.Text))
            {
                var row = this.BindingContext as PriceBookLineItem;
                if (row != null)
                {
                    TextFocusedCommand?.Execute(row);
                }
            }

        }

        private void DecrementClicked(object sender, EventArgs e)
        {
            var row = this.BindingContext as PriceBookLineItem;
            if (row != null)
            {
                if (row.Item.ItemType == serviceAgreementItemType)
                {
                    // Decrements stop at 0. Text that does not parse counts as 0, so nothing
                    // changes.
                    int minimumValue = -1;
                    int.TryParse(this.QuantityEty.Text, out int v);
                    if (minimumValue < 0)
                        minimumValue = 0;
                    if (v > minimumValue)
                    {
                        v--;
                        row.Item.QuantityValue = v;
                    }
                }
                else if (row.Item.ItemType != materialItemType)
                {
                    int minimumValue = -9999;
                    int.TryParse(this.QuantityEty.Text, out int v);

                    if (minimumValue < 0)
                        minimumValue = 0;
                    if (v > minimumValue)
                    {
                        v--;
                        row.Item.QuantityValue = v;
                    }
                }
                else
                {
                    decimal minimumValue = -9999;
                    decimal.TryParse(this.QuantityEty.Text, out decimal v);

                    if (minimumValue < 0)
                        minimumValue = 0;
                    if (v > minimumValue)
                    {
                        v--;
                        row.Item.QuantityValue = v;
                    }
                }
            }
        }

        private void IncrementClicked(object sender, EventArgs e)
        {
            var row = this.BindingContext as PriceBookLineItem;
            if (row != null)
            {
                // Empty text notifies TextFocusedCommand first. If the text is still empty, it
                // parses as 0 and the tap sets 1.
                if (string.IsNullOrEmpty(QuantityEty.Text))
                {
                    TextFocusedCommand?.Execute(row);

                }


                if (row.Item.ItemType == serviceAgreementItemType)
                {
                    int.TryParse(this.QuantityEty.Text, out int v);
                    // Service agreement lines only step up from below 1, so taps at 1 do nothing.
                    if (v < 1)
                    {
                        v++;
                        row.Item.QuantityValue = v;
                        return;
                    }
                }
                else if (row.Item.ItemType != materialItemType)
                {
                    int.TryParse(this.QuantityEty.Text, out int v);
                    if (v < maxLaborQuantityBound)
                    {
                        v++;
                        row.Item.QuantityValue = v;
                    }
                }
                else
                {
                    decimal.TryParse(this.QuantityEty.Text, out decimal v);
                    // Steps by whole units, so 2.5 becomes 3.5.
                    if (v < maxQuantityBound)
                    {
                        v++;
                        row.Item.QuantityValue = v;
                    }
                }

            }

        }
    }
}
