/*
 * Wraps an inner `entry` control in a reusable view whose bindable properties can be set from XAML
 * or bound from a view model. Text flows both ways: setting Text pushes the value into the inner
 * control, and the inner control's text-changed handler writes it back, updates the clear button
 * and re-raises OnTextChanged to subscribers. Placeholder, IsPassword and Keyboard reach the inner
 * control only when the binding context changes. Two button handlers clear the text and switch
 * between masked and shown password text.
 */
namespace FSMobileApp.Views.Templates {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Telerik.XamarinForms.Input;
    using FSMobileApp.Renderer;
    using Xamarin.Forms.GoogleMaps;
    using Xamarin.Essentials;
    
    
    public partial class EntryTemplate : global::Xamarin.Forms.ContentView {
        
        /// <summary>
        /// Two-way, so edits typed into the inner control flow back to the bound source. The
        /// propertyChanged callback runs only when the stored value really changes, so writing back
        /// text the inner control already holds does not push it again.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(EntryTemplate), default(string), BindingMode.TwoWay, propertyChanged: (bindable, oldVal, newval)=>
        {
            EntryTemplate entry = (EntryTemplate)bindable;
            entry.entry.Text = (string)newval;
        }        
        );
        
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(EntryTemplate), default(string), BindingMode.OneWay);
        
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(EntryTemplate), default(bool), BindingMode.OneWay);
        
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(EntryTemplate), Keyboard.Default, BindingMode.OneWay);
        
        /// <summary>
        /// The default of int.MaxValue means no practical length limit unless one is set.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(EntryTemplate), int.MaxValue, BindingMode.OneWay);
        
        public static readonly BindableProperty IsVisibilityProperty = BindableProperty.Create(nameof(IsVisibility), typeof(bool), typeof(EntryTemplate), default(bool), BindingMode.OneWay);
        
        public static readonly BindableProperty IsHighLightedProperty = BindableProperty.Create(nameof(IsHighLighted), typeof(bool), typeof(EntryTemplate), default(bool), BindingMode.OneWay);

        public string Text {
            get {
                return (string)GetValue(TextProperty);
            }
            set {
                SetValue(TextProperty, value);
                // SetValue already raises PropertyChanged when the value differs; this call raises
                // it again, even when the value is unchanged.
                OnPropertyChanged(nameof(Text));
            }
        }

        public string Placeholder {
            get {
                return (string)GetValue(PlaceholderProperty);
            }
            set {
                SetValue(PlaceholderProperty, value);
            }
        }

        public bool IsPassword {
            get {
                return (bool)GetValue(IsPasswordProperty);
            }
            set {
                SetValue(IsPasswordProperty, value);
            }
        }

        public Keyboard Keyboard {
            get {
                return (Keyboard)GetValue(KeyboardProperty);
            }
            set {
                SetValue(KeyboardProperty, value);
            }
        }

        public int MaxLength {
            get {
                return (int)GetValue(MaxLengthProperty);
            }
            set {
                SetValue(MaxLengthProperty, value);
            }
        }

        public bool IsVisibility {
            get {
                return (bool)GetValue(IsVisibilityProperty);
            }
            set {
                SetValue(IsVisibilityProperty, value);
            }
        }

        public bool IsHighLighted {
            get {
                return (bool)GetValue(IsHighLightedProperty);
            }
            set {
                SetValue(IsHighLightedProperty, value);
            }
        }

        public event EventHandler OnTextChanged;
        /// <summary>
        /// Text is stored before the clear button is updated, because setClearButtonVisibility
        /// reads Text. Subscribers receive the inner control as sender, not this view.
        /// </summary>
        private void textFieldTextChanged(object sender, TextChangedEventArgs e)
        {
            this.Text = e.NewTextValue;
            setClearButtonVisibility();
            OnTextChanged?.Invoke(sender, e);
        }

        // Custom Event 
        public event EventHandler OnTextCompleted;
        private void EntryTextCompleted(object sender, System.EventArgs e)
        {
            OnTextCompleted?.Invoke(sender, e);
        }
        // Custom Event
        public event EventHandler OnEntryFocused;
        private void EntryFocused(object sender, TextChangedEventArgs e)
        {
            OnEntryFocused?.Invoke(sender, e);
        }
        // Custom Event
        public event EventHandler OnEntryUnFocused;
        private void EntryUnFocused(object sender, TextChangedEventArgs e)
        {
            OnEntryUnFocused?.Invoke(sender, e);
        }
        /// <summary>
        /// The text becomes String.Empty, not null, and is mirrored into Text before the visibility
        /// check, so the clear button hides straight away.
        /// </summary>
        private void ClearButtonPressed(object sender, EventArgs e)
        {
            RadButton rad = (RadButton)sender;
            entry.Text = String.Empty;
            Text = entry.Text;
            setClearButtonVisibility();
        }
        public EntryTemplate() {
            this.InitializeComponent();
        }

        /// <summary>
        /// These values are copied once per binding context change. A later change to Placeholder,
        /// IsPassword or Keyboard alone is not forwarded to the inner control.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            entry.WatermarkText = Placeholder;
            entry.IsPassword = IsPassword;
            entry.Keyboard = Keyboard;
            setClearButtonVisibility();

        }
        private void setClearButtonVisibility()
        {
            // Null and "" both hide the button. For example, "a" shows it, and clearing to ""
            // hides it.
            ClearButton.IsVisible = !string.IsNullOrEmpty(Text);

        }

        /// <summary>
        /// The pressed button's current icon decides the next state. If it shows Visibility, the
        /// text becomes masked and passwordVisibility switches to VisibilityOff. Any other icon
        /// unmasks the text and sets the icon back to Visibility.
        /// </summary>
        private void VisibleButtonPressed(object sender, EventArgs e)
        {
            RadButton rad = (RadButton)sender;
            if (rad.Text == ViewModels.Base.MaterialIcon.Visibility)
            {
                entry.IsPassword = true;
                passwordVisibility.Text = ViewModels.Base.MaterialIcon.VisibilityOff;
                return;
            }
            entry.IsPassword = false;
            passwordVisibility.Text = ViewModels.Base.MaterialIcon.Visibility;
        }
    }
}
