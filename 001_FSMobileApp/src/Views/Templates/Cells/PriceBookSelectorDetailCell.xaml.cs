/*
 * A Xamarin.Forms view for one price-book line that lets the user set the quantity of the bound
 * PriceBookLineItem, either by typing into QuantityEty or with the increase and decrease buttons,
 * and writes the result to Item.QuantityValue. The rules depend on Item.ItemType: labor, service
 * agreements and all other items are each bounded and parsed differently. Typed edits go through
 * OnTextChanged, which turns the text into a quantity and then calls SetTextChanged, which selects
 * or deselects the item and passes it to TextChangedCommand. TextFocusedCommand receives the line
 * item when the entry is empty and either gets focus or the increase button is pressed.
 */
using System;
using System.Windows.Input;
using FSMobileApp.Models.Ticket;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates.Cells
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PriceBookSelectorDetailCell : ContentView
    {
        /// <summary>
        /// Upper limit used by the increase button for non-labor items; the decrease button negates
        /// it and then clamps that floor to 0.
        /// </summary>
        private const int maxQuantityBound = 9999;
        private const int maxLaborQuantityBound = 9999;
        const int maxServiceAgreementQuantityBound = 1;

        public event EventHandler TextChanged;
        /// <summary>
        /// Defaults to true and binds two-way; the same holds for PriceVisibiltyProperty.
        /// </summary>
        public static readonly BindableProperty ShowQOHProperty = BindableProperty.Create(nameof(ShowQOH), typeof(bool), typeof(PriceBookSelectorDetailCell), true, BindingMode.TwoWay);

        public static readonly BindableProperty PriceVisibiltyProperty = BindableProperty.Create(nameof(IsPriceVisible), typeof(bool), typeof(PriceBookSelectorDetailCell), true, BindingMode.TwoWay);

        public static readonly BindableProperty TextProperty =
           BindableProperty.Create(nameof(Text), typeof(string), typeof(PriceBookSelectorDetailCell), null, BindingMode.OneWay);

        public static readonly BindableProperty SearchTextProperty =
          BindableProperty.Create(nameof(SearchText), typeof(string), typeof(PriceBookSelectorDetailCell), null, BindingMode.OneWay);

        public static readonly BindableProperty TextChangedCommandProperty = BindableProperty.Create(
        propertyName: nameof(TextChangedCommand),
        returnType: typeof(ICommand),
        declaringType: typeof(PriceBookSelectorDetailCell),
        defaultValue: default(ICommand),BindingMode.OneWay);


        public static readonly BindableProperty ItemTappedCommandProperty = BindableProperty.Create(
            propertyName: nameof(ItemTappedCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(PriceBookSelectorDetailCell),
            defaultValue: default(ICommand), BindingMode.TwoWay);

        public static readonly BindableProperty TextFocusedCommandProperty = BindableProperty.Create(
            propertyName: nameof(TextFocusedCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(PriceBookSelectorDetailCell),
            defaultValue: default(ICommand), BindingMode.OneWay);

        public ICommand TextChangedCommand
        {
            get => (ICommand)GetValue(TextChangedCommandProperty);
            set => SetValue(TextChangedCommandProperty, value);
        }

        public ICommand ItemTappedCommand
        {
            get => (ICommand)GetValue(ItemTappedCommandProperty);
            set => SetValue(ItemTappedCommandProperty, value);
        }

        public ICommand TextFocusedCommand
        {
            get => (ICommand)GetValue(TextFocusedCommandProperty);
            set => SetValue(TextFocusedCommandProperty, value);
        }

        /// <summary>
        /// Ignores any bindable that is not this cell; otherwise it raises PropertyChanged for
        /// TextChangedCommand.
        /// </summary>
        static void OnCommandPropertyChanged(BindableObject bindable, ICommand oldValue, ICommand newValue)
        {
            var control = bindable as PriceBookSelectorDetailCell;
            if (control == null)
            {
                return;
            }

            control.OnCommandChanged();
        }

        void OnCommandChanged()
        {
            OnPropertyChanged(nameof(TextChangedCommand));
        }

        /// <summary>
        /// Bindings write through SetValue directly, so the extra OnPropertyChanged in this setter
        /// and the ones below runs only when the property is set from code.
        /// </summary>
        public bool ShowQOH
        {
            get
            {
                return (bool)GetValue(ShowQOHProperty);
            }
            set
            {
                SetValue(ShowQOHProperty, value);
                OnPropertyChanged(nameof(ShowQOH));
            }
        }

        public bool IsPriceVisible
        {
            get
            {
                return (bool)GetValue(PriceVisibiltyProperty);
            }
            set
            {
                SetValue(PriceVisibiltyProperty, value);
                OnPropertyChanged(nameof(IsPriceVisible));
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);

                OnPropertyChanged(nameof(Text));
            }
        }


        public string SearchText
        {
            get
            {
                return (string)GetValue(SearchTextProperty);
            }
            set
            {
                SetValue(SearchTextProperty, value);

                OnPropertyChanged(nameof(SearchText));
            }
        }

        public PriceBookSelectorDetailCell()
        {
            InitializeComponent();
            // Removing each handler before adding it keeps it attached at most once.
            QuantityEty.Focused -= EntryFocused;
            QuantityEty.Focused += EntryFocused;
            QuantityEty.TextChanged -= OnTextChanged;
            QuantityEty.TextChanged += OnTextChanged;

        }

        /// <summary>
        /// Turns typed text into a quantity for the bound line item, then reports the edit through
        /// SetTextChanged.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The first text change, or any change with a null old value, is ignored completely.
            if (e == null || e?.NewTextValue == null || e?.OldTextValue == null) return;

            Text = e?.NewTextValue;

            // Detached while the quantity is updated, so any TextChanged the entry raises in the
            // meantime is not handled; every exit below must reattach it.
            QuantityEty.TextChanged -= OnTextChanged;


            if (BindingContext is PriceBookLineItem item)
            {
                if (item.Item.ItemType == TicketItemTypes.Labor)
                {
                    var value = 0;
                    // Any labor text longer than one character is cut by its last character and
                    // the rest is parsed, so "10" gives 1 and "19" gives 1. A failed parse gives
                    // 0. This path returns before SetTextChanged, so selection is not updated.
                    if (Text.Length > 1)
                    {
                        int.TryParse(Text.Remove(Text.Length - 1, 1), out value);
                        item.Item.QuantityValue = value;
                        QuantityEty.TextChanged += OnTextChanged;
                        return;
                    }

                    var result = int.TryParse(Text, out var number);

                    // A non-numeric single character, such as "a", becomes an empty string after
                    // the cut, so value stays 0.
                    if (!result && !string.IsNullOrEmpty(Text))
                    {
                        int.TryParse(Text.Remove(Text.Length - 1, 1), out value);
                    }


                    // Any single labor digit above 1, such as "5", gives quantity 0. The cell's
                    // Text is reset to "0", but QuantityEty.Text is not. The replaced event args
                    // carry empty new text, so SetTextChanged deselects the item.
                    if (number > 1)
                    {
                        number = 0;
                        Text = "0";
                        e = new TextChangedEventArgs(e.OldTextValue, string.Empty);
                    }

                    item.Item.QuantityValue = result ? number : value;
                }
                else if (item.Item.ItemType != TicketItemTypes.ServiceAgreement)
                {
                    var value = 0;
                    // Non-labor text is limited to four digits: a fifth keystroke is dropped, so
                    // "12345" gives 1234. As in the labor branch, this return skips
                    // SetTextChanged.
                    if (Text.Length > 4)
                    {
                        int.TryParse(Text.Remove(Text.Length - 1, 1), out value);
                        item.Item.QuantityValue = value;
                        QuantityEty.TextChanged += OnTextChanged;
                        return;
                    } 
                    var result = int.TryParse(Text, out var number);

                    // Text that fails to parse retries without its last character, so "12a" gives
                    // 12 and a lone "-" gives 0.
                    if (!result && !string.IsNullOrEmpty(Text))
                    {
                        int.TryParse(Text.Remove(Text.Length - 1, 1), out value);
                    }

                    item.Item.QuantityValue = result ? number : value;
                }
            }
            // Service-agreement items reach this point with their quantity unchanged and are only
            // selected or deselected.
            SetTextChanged(sender, e);

            QuantityEty.TextChanged += OnTextChanged;
        }

   
        /// <summary>
        /// Empty new text deselects the item, while any other changed text selects it. In both
        /// cases TextChangedCommand gets the line item. Unchanged text does nothing.
        /// </summary>
        void SetTextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e?.NewTextValue))
            {
                if (BindingContext is PriceBookLineItem)
                {
                    (BindingContext as PriceBookLineItem).Item.IsSelected = false;
                    TextChangedCommand?.Execute((BindingContext as PriceBookLineItem));
                }
            }
            else if(!e.NewTextValue.Equals(e.OldTextValue))
            {
                if (BindingContext is PriceBookLineItem)
                {
                    (BindingContext as PriceBookLineItem).Item.IsSelected = true;
                    TextChangedCommand?.Execute((BindingContext as PriceBookLineItem));
                }
            }
        }

        /// <summary>
        /// Only an empty entry triggers TextFocusedCommand, so focusing an entry that already holds
        /// a quantity does nothing.
        /// </summary>
        void EntryFocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(QuantityEty.Text))
            {
                var item = BindingContext as PriceBookLineItem;
                if (item !=null)
                    TextFocusedCommand?.Execute(item);
            }
        }

        /// <summary>
        /// Lowers the quantity by one without going below 0. Only QuantityValue is written here,
        /// not QuantityEty.Text.
        /// </summary>
        void DecreaseQtyClicked(object sender, EventArgs e)
        {
            if (BindingContext is PriceBookLineItem item)
            {
                if (item.Item.ItemType == TicketItemTypes.Labor)
                {
                    var minBound = -1;
                    int.TryParse(QuantityEty.Text, out var result);

                    // The floor of -1 is always clamped to 0, so labor decrements only from a
                    // parsed value above 0. Unparseable text reads as 0 and is left unchanged.
                    if (minBound < 0)
                        minBound = 0;
                    if (result > minBound)
                    {
                        result--;
                        item.Item.QuantityValue = result;
                    }
                }
                else if (item.Item.ItemType != TicketItemTypes.ServiceAgreement)
                {
                    var minBound = -maxQuantityBound;
                    int.TryParse(QuantityEty.Text, out var result);

                    if (minBound < 0)
                        minBound = 0;
                    if (result > minBound)
                    {
                        result--;
                        item.Item.QuantityValue = result;
                    }
                }
                else
                {
                    var minBound = -maxQuantityBound;
                    // Service agreements are parsed as decimals, and Math.Max stops a fractional
                    // value at 0: 0.5 becomes 0 rather than -0.5.
                    decimal.TryParse(QuantityEty.Text, out var result);

                    if (minBound < 0)
                        minBound = 0;
                    if (result > minBound)
                    {
                        result = Math.Max(result - 1, minBound);
                        item.Item.QuantityValue = result;
                    }
                }
            }
        }

        /// <summary>
        /// Raises the quantity by one within the bounds for the item's type.
        /// </summary>
        void IncreaseQtyClicked(object sender, EventArgs e)
        {
            if (BindingContext is PriceBookLineItem item)
            {
                // An empty entry first gets the same TextFocusedCommand as focusing it. The parse
                // below then reads 0, because TryParse fails on empty text.
                if (string.IsNullOrEmpty(QuantityEty.Text))
                {
                    TextFocusedCommand?.Execute(item);
                }

                if (item.Item.ItemType == TicketItemTypes.Labor)
                {
                    int.TryParse(QuantityEty.Text, out var result);

                    // Labor increments only from below 1, so the button cannot take it past 1: 0
                    // becomes 1, and 1 stays 1.
                    if (result < 1)
                    {
                        result++;
                        item.Item.QuantityValue = result;
                    }
                }
                else if (item.Item.ItemType != TicketItemTypes.ServiceAgreement)
                {
                    int.TryParse(QuantityEty.Text, out var result);

                    // Whole-number items stop at maxQuantityBound: 9998 becomes 9999, and 9999
                    // stays.
                    if (result < maxQuantityBound)
                    {
                        result++;
                        item.Item.QuantityValue = result;
                    }
                }
                else
                {
                    // Service agreements keep any fraction while stepping up, so 0.5 becomes 1.5,
                    // and they stop once the value reaches maxQuantityBound.
                    decimal.TryParse(QuantityEty.Text, out var result);

                    if (result < maxQuantityBound)
                    {
                        result++;
                        item.Item.QuantityValue = result;
                    }
                }
            }
        }
    }
}
