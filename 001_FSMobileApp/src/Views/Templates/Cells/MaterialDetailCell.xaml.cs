/*
 * Backs a material list cell whose quantity entry and plus/minus buttons edit the bound
 * MaterialItem's Quantity and selection state. Typed text is passed through OnTextChanged, which
 * trims input longer than four characters and parses the rest into Quantity. SetTextChanged then
 * marks the item selected when the text is non-empty and not "0", and passes the item to
 * TextChangedCommand. The buttons read the entry's current text and step Quantity within 0 to
 * 9999.
 */
using FFImageLoading.Forms;
using FSMobileApp.ViewModels.Base;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace FSMobileApp.Views.Templates.Cells
{
    public partial class MaterialDetailCell
    {
        /// <summary>
        /// Upper limit for the increase button; typed input is separately capped at four characters
        /// in OnTextChanged.
        /// </summary>
        private const int maxQuantityBound = 9999;

        #region Attributes
        public static readonly BindableProperty ShowQOHProperty = BindableProperty.Create("ShowQOH", typeof(bool), typeof(MaterialDetailCell), true, BindingMode.OneWay);
        /// <summary>
        /// The field name differs from the registered property name "IsPriceVisible", which is what
        /// bindings and the IsPriceVisible wrapper use.
        /// </summary>
        public static readonly BindableProperty PriceVisibiltyProperty = BindableProperty.Create("IsPriceVisible", typeof(bool), typeof(MaterialDetailCell), true, BindingMode.OneWay);
        #endregion

        #region Public Attributes

        /// <summary>
        /// Two-way by default, so Text, which OnTextChanged mirrors from the entry, can flow back
        /// to a bound source.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(MaterialDetailCell), defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty TextChangedCommandProperty = BindableProperty.Create("TextChangedCommand", typeof(ICommand), typeof(MaterialDetailCell), defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty SearchTextProperty = BindableProperty.Create("SearchText", typeof(string), typeof(MaterialDetailCell), defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty ItemTapCommandProperty = BindableProperty.Create("ItemTapCommand", typeof(ICommand), typeof(MaterialDetailCell));
        #endregion

        #region Public Events
        public event EventHandler TextChanged;
        #endregion

        #region Public Properties
        public ICommand ItemTapCommand
        {
            get => (ICommand)GetValue(ItemTapCommandProperty);
            set => SetValue(ItemTapCommandProperty, value);
        }

        public ICommand TextChangedCommand
        {
            get => (ICommand)GetValue(TextChangedCommandProperty);
            set => SetValue(TextChangedCommandProperty, value);
        }

        static void OnCommandPropertyChanged(BindableObject bindable, ICommand oldValue, ICommand newValue) => (bindable as MaterialDetailCell)?.OnCommandChanged();

        void OnCommandChanged() => OnPropertyChanged(nameof(TextChangedCommand));
        public bool ShowQOH
        {
            get => (bool)GetValue(ShowQOHProperty);

            set
            {
                SetValue(ShowQOHProperty, value);
                OnPropertyChanged("ShowQOH");
            }
        }

        public bool IsPriceVisible
        {
            get => (bool)GetValue(PriceVisibiltyProperty);

            set
            {
                SetValue(PriceVisibiltyProperty, value);
                OnPropertyChanged("IsPriceVisible");
            }
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);

            set
            {
                SetValue(TextProperty, value);
                OnPropertyChanged("Text");
            }
        }

        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);

            set
            {
                SetValue(SearchTextProperty, value);
                OnPropertyChanged("SearchText");
            }
        }

		#endregion

        #region Constructors

        public MaterialDetailCell()
        {
            InitializeComponent();

            // Detaching before attaching keeps exactly one subscription even if the handler were
            // already attached.
            QuantityEty.TextChanged -= OnTextChanged;
            QuantityEty.TextChanged += OnTextChanged;
        }

        #endregion

        #region Private Methods

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Text is mirrored before any filtering, so it holds the raw typed value.
            Text = e.NewTextValue;
            // Null on either side returns before the handler is detached.
            if (e.NewTextValue == null || e.OldTextValue == null) return;

            // Detached so that writing QuantityEty.Text below does not re-enter this handler;
            // every later path reattaches it before returning.
            QuantityEty.TextChanged -= OnTextChanged;
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                if (BindingContext is Models.Material.MaterialItem matItem)
                {
                    int conVal = 0;
                    // Input over four characters loses its last character, e.g. "12345" becomes
                    // "1234". This path returns without updating Quantity or calling
                    // SetTextChanged.
                    if (Text.Length > 4)
                    {
                        int.TryParse(Text?.Remove((Text.Length) - 1, 1), out conVal);
                        QuantityEty.Text = Convert.ToString(conVal);
                        QuantityEty.TextChanged += OnTextChanged;
                        return;
                    }

                    var result = int.TryParse(Text, out var integer);
                    // A failed parse retries without the last character, e.g. "12a" gives 12; if
                    // both parses fail, conVal stays 0.
                    if (!result && !string.IsNullOrEmpty(Text)) int.TryParse(Text?.Remove((Text.Length) - 1, 1), out conVal);

                    matItem.Quantity = result ? integer : conVal;
                }
            }
            // Also reached when the new text is empty, so clearing the entry deselects the item.
            SetTextChanged(sender, e);
            QuantityEty.TextChanged += OnTextChanged;
        }


        private void SetTextChanged(object sender, TextChangedEventArgs e)
        {
            // Any non-empty text other than "0" selects the item; either way the item is passed to
            // TextChangedCommand.
            if (!string.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue != "0")
            {
                (BindingContext as Models.Material.MaterialItem).IsSelected = true;
                TextChangedCommand?.Execute((BindingContext as Models.Material.MaterialItem));
            }
            else
            {
                (BindingContext as Models.Material.MaterialItem).IsSelected = false;
                TextChangedCommand?.Execute((BindingContext as Models.Material.MaterialItem));
            }
        }

        private void EntryFocused(object sender, FocusEventArgs e)
        {
            var entry = (Entry)sender;
            if (e.IsFocused)
            {
                // The "0" placeholder is hidden while editing and restored when focus leaves.
                entry.Placeholder = null;
            }
            else
            {
                entry.Placeholder = "0";
            }
        }

        private void DecreaseQtyClicked(object sender, EventArgs e)
        {
            if (BindingContext is Models.Material.MaterialItem matItem)
            {
                // Lower is always raised to 0 on the next check, so the effective floor is 0.
                var Lower = -9999;

                // Unparsable or empty text leaves value at 0, so the decrease does nothing.
                decimal.TryParse(this.QuantityEty.Text, out var value);
               
                if (Lower < 0)
                    Lower = 0;
                if (value > Lower)
                {
                    // For example, "3" sets Quantity to 2; "0" is not above the floor and is left
                    // unchanged.
                    value = Math.Max(value - 1, Lower);
                    matItem.Quantity = value;
                }
            }
        }

        private void IncreaseQtyClicked(object sender, EventArgs e)
        {
            if (BindingContext is Models.Material.MaterialItem matItem)
            {
                decimal.TryParse(this.QuantityEty.Text, out var value);

                //Setting the max range of Quantity
                if (value < maxQuantityBound)
                {
                    // For example, "9998" becomes 9999; at 9999 the increase is ignored.
                    value++;
                    matItem.Quantity = value;
                }
            }
        }
        #endregion
    }
}
