/*
 * A reusable Xamarin.Forms view that shows a bordered card with a small text label and exposes
 * bindable properties a page can set from XAML. Most property-changed callbacks copy the new value
 * onto the named inner elements (the card, the label, the main grid). The label's visibility is
 * decided in three places: the IsEdittable callback, the IsCollapsed setter, and the layout pass
 * in OnSizeAllocated. The isCollapsedPressed flag links them: once the toggle command or code has
 * set IsCollapsed, layout passes stop recomputing visibility, so the user's choice is not
 * overwritten on the next resize.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DropDownEntry : ContentView
    {
        #region Properties
        /// <summary>
        /// Has no change callback, so any effect of a new placeholder comes only from XAML bindings
        /// against this control, which the constructor enables by making the control the card's
        /// binding context.
        /// </summary>
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(DropDownEntry), string.Empty, BindingMode.OneWay);
        public string Placeholder
        {
            get => (string)base.GetValue(PlaceholderProperty);
            set
            {
                SetValue(PlaceholderProperty, value);
                OnPropertyChanged(nameof(Placeholder));
            }
        }

        /// <summary>
        /// Has no change callback. Setting it only stores the value and raises PropertyChanged for
        /// bindings to read.
        /// </summary>
        public static readonly BindableProperty SearchTextProperty = BindableProperty.Create(nameof(SearchText), typeof(string), typeof(DropDownEntry), string.Empty, BindingMode.OneWay);
        public string SearchText
        {
            get => (string)base.GetValue(SearchTextProperty);
            set
            {
                SetValue(SearchTextProperty, value);
                OnPropertyChanged(nameof(SearchText));
            }
        }

        /// <summary>
        /// The only property here that binds two-way by default, so edits made inside the control
        /// can flow back to the page's bound source.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(DropDownEntry), null, BindingMode.TwoWay);
        public string Text
        {
            get => (string)base.GetValue(TextProperty);
            set
            {
                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// Defaults to TextType.Text and binds two-way. The callback casts the enum to int and
        /// applies it to the label, with 0 giving Text and any other value giving Html; for example
        /// Html (1) makes the label render markup.
        /// </summary>
        public static readonly BindableProperty TextTypeProperty = BindableProperty.Create(propertyName: nameof(TextType),
                                                                                      returnType: typeof(TextType),
                                                                                      declaringType: typeof(DropDownEntry),
                                                                                      defaultValue: TextType.Text, defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldVal, newval) =>
                                                                                      {
                                                                                          DropDownEntry entry = bindable as DropDownEntry;
                                                                                          if (entry != null)
                                                                                          {
                                                                                              // An unboxing cast to int works here because the
                                                                                              // boxed enum's underlying type is int.
                                                                                              int newResult = (int)newval;
                                                                                              entry.commentSmallTextLbl.TextType = newResult == 0 ? TextType.Text : TextType.Html;
                                                                                          }
                                                                                      });
        public TextType TextType
        {
            get => (TextType)base.GetValue(TextTypeProperty);
            set
            {
                SetValue(TextTypeProperty, value);
                OnPropertyChanged(nameof(TextType));
            }
        }



        /// <summary>
        /// When this changes, the label is hidden while the control is editable and shown when it
        /// is not. OnSizeAllocated recomputes the same visibility with IsReadOnly taken into
        /// account, and its result wins on any later layout pass until IsCollapsed is set.
        /// </summary>
        public static readonly BindableProperty IsEdittableProperty = BindableProperty.Create(nameof(IsEdittable),
                                                                                         typeof(bool),
                                                                                         typeof(DropDownEntry),
                                                                                         false, propertyChanged: (bindable, oldVal, newval) =>
                                                                                         {
                                                                                             DropDownEntry entry = bindable as DropDownEntry;
                                                                                             if (entry != null)
                                                                                             {
                                                                                                 bool result = (bool)newval;
                                                                                                 entry.commentSmallTextLbl.IsVisible = !result;
                                                                                             }
                                                                                         }, defaultBindingMode: BindingMode.OneWay);
        public bool IsEdittable
        {
            get => (bool)base.GetValue(IsEdittableProperty);
            set
            {
                SetValue(IsEdittableProperty, value);
                OnPropertyChanged(nameof(IsEdittable));
            }
        }

        /// <summary>
        /// The change callback does nothing, so this value only matters when OnSizeAllocated reads
        /// it. There, true forces the label visible even when IsEdittable is true.
        /// </summary>
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly),
                                                                                    typeof(bool),
                                                                                    typeof(DropDownEntry),
                                                                                    false, propertyChanged: (bindable, oldVal, newval) =>
                                                                                    {
                                                                                    }, defaultBindingMode: BindingMode.OneWay);
        public bool IsReadOnly
        {
            get => (bool)base.GetValue(IsReadOnlyProperty);
            set
            {
                SetValue(IsReadOnlyProperty, value);
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        /// <summary>
        /// Has no change callback. Setting it changes nothing in this class beyond storing the
        /// value and notifying bindings.
        /// </summary>
        public static readonly BindableProperty IsArrowShowProperty = BindableProperty.Create(nameof(IsArrowShow),
                                                                    typeof(bool),
                                                                    typeof(DropDownEntry),
                                                                    false);
        public bool IsArrowShow
        {
            get => (bool)base.GetValue(IsArrowShowProperty);
            set
            {
                SetValue(IsArrowShowProperty, value);
                OnPropertyChanged(nameof(IsArrowShow));
            }
        }

        public static BindableProperty FrameElevationProperty = BindableProperty.Create(nameof(FrameElevation), typeof(int),
                                                                typeof(DropDownEntry), 0, propertyChanged: (bindable, oldVal, newVal) =>
                                                                {
                                                                    DropDownEntry entry = (DropDownEntry)bindable;
                                                                }, defaultBindingMode: BindingMode.OneWay);
        public int FrameElevation
        {
            get => (int)base.GetValue(FrameElevationProperty);
            set
            {
                SetValue(FrameElevationProperty, value);
                OnPropertyChanged(nameof(FrameElevation));
            }
        }

        /// <summary>
        /// Each new color is copied straight onto the card's BorderColor. Because callbacks do not
        /// fire for the default, the Transparent default never reaches the card unless a value is
        /// actually set.
        /// </summary>
        public static readonly BindableProperty FrameOutLineColorProperty = BindableProperty.Create(nameof(FrameOutlineColor),
                                                                                                    typeof(Color),
                                                                                                    typeof(DropDownEntry),
                                                                                                    Color.Transparent, propertyChanged: (bindable, oldVal, newval) =>
                                                                                                    {
                                                                                                        DropDownEntry dropDownEntry = (DropDownEntry)bindable;
                                                                                                        dropDownEntry.matCard.BorderColor = (Color)newval;
                                                                                                    }, defaultBindingMode: BindingMode.OneWay);
        public Color FrameOutlineColor
        {
            get => (Color)GetValue(FrameOutLineColorProperty);
            set
            {
                SetValue(FrameOutLineColorProperty, value);
                OnPropertyChanged(nameof(FrameOutlineColor));
            }
        }

        /// <summary>
        /// The default color is read from the application's resource dictionary when the static
        /// field initializes, which happens the first time the type is used. Application.Current
        /// must exist and contain a "GrayTextColor" Color entry by then, or the type initializer
        /// throws. New values are pushed onto the label.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor),
                                                                                    typeof(Color),
                                                                                    typeof(DropDownEntry),
                                                                                    (Color)Application.Current.Resources["GrayTextColor"], propertyChanged: (bindable, oldVal, newval) =>
                                                                                    {
                                                                                        DropDownEntry dropDownEntry = (DropDownEntry)bindable;
                                                                                        dropDownEntry.commentSmallTextLbl.TextColor = (Color)newval;
                                                                                    }, defaultBindingMode: BindingMode.OneWay);
        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set
            {
                SetValue(TextColorProperty, value);
                OnPropertyChanged(nameof(TextColor));
            }
        }

        /// <summary>
        /// Defaults to 14.0. Each change is copied onto the label's FontSize.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize),
                                                                                typeof(double),
                                                                                typeof(DropDownEntry),
                                                                                14.0, propertyChanged: (bindable, oldVal, newval) =>
                                                                                {
                                                                                    DropDownEntry dropDownEntry = (DropDownEntry)bindable;
                                                                                    dropDownEntry.commentSmallTextLbl.FontSize = (double)newval;
                                                                                }, defaultBindingMode: BindingMode.OneWay);
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set
            {
                SetValue(FontSizeProperty, value);
                OnPropertyChanged(nameof(FontSize));
            }
        }

        /// <summary>
        /// Defaults to -1. Because property-changed callbacks do not fire for the default, the
        /// label and grid keep their XAML settings until a different value is set.
        /// </summary>
        public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create(nameof(MaxLines), typeof(int),
                                                                                typeof(DropDownEntry), -1, propertyChanged: (bindable, oldVal, newval) =>
                                                                                {
                                                                                    DropDownEntry dropDown = (DropDownEntry)bindable;
                                                                                    int maxLines = (int)newval;
                                                                                    // Exactly 2 removes all grid padding. Any other
                                                                                    // value, for example 3 or -1 set after another
                                                                                    // value, gives 15 units left and right and none top
                                                                                    // and bottom. The label's MaxLines is updated in
                                                                                    // every case.
                                                                                    if (maxLines == 2)
                                                                                    {
                                                                                        dropDown.mainGrid.Padding = new Thickness(0); ;
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        dropDown.mainGrid.Padding = new Thickness(15, 0);
                                                                                    }
                                                                                    dropDown.commentSmallTextLbl.MaxLines = maxLines;
                                                                                }, defaultBindingMode: BindingMode.OneWay);
        public int MaxLines
        {
            get => (int)GetValue(MaxLinesProperty);
            set
            {
                SetValue(MaxLinesProperty, value);
                OnPropertyChanged(nameof(MaxLines));
            }
        }

        /// <summary>
        /// Has no change callback. The 40.0 default is only used where XAML bindings read it.
        /// </summary>
        public static readonly BindableProperty MinimumHeightProperty = BindableProperty.Create(nameof(MinimumHeight),
                                                                                   typeof(double),
                                                                                   typeof(DropDownEntry),
                                                                                   40.0, BindingMode.OneWay);
        public double MinimumHeight
        {
            get => (double)GetValue(MinimumHeightProperty);
            set
            {
                SetValue(MinimumHeightProperty, value);
                OnPropertyChanged(nameof(MinimumHeight));
            }
        }

        /// <summary>
        /// Starts as true. Bindings set the stored value directly and skip the CLR setter below, so
        /// its extra steps only run when code or the toggle command assigns the property.
        /// </summary>
        public static readonly BindableProperty IsCollapsedProperty = BindableProperty.Create(nameof(IsCollapsed),
                                                                                    typeof(bool),
                                                                                    typeof(DropDownEntry),
                                                                                    true, BindingMode.OneWay);
        public bool IsCollapsed
        {
            get => (bool)base.GetValue(IsCollapsedProperty);
            set
            {
                // The flag is raised before the value is stored. From then on OnSizeAllocated
                // returns early, which keeps the visibility chosen here from being overwritten by
                // the next layout pass.
                isCollapsedPressed = true;
                SetValue(IsCollapsedProperty, value);
                // Collapsed means the label is visible here, so true shows it and false hides it.
                commentSmallTextLbl.IsVisible = value;
                OnPropertyChanged(nameof(IsCollapsed));
            }
        }

        /// <summary>
        /// InitializeComponent must run first because it creates the named elements that the
        /// callbacks and the next line use.
        /// </summary>
        public DropDownEntry()
        {
            InitializeComponent();
            // Binding the card to the control itself lets the card's XAML bindings read this
            // control's properties instead of the page's binding context.
            matCard.BindingContext = this;
        }

        private void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        #endregion

        #region ICommand
        /// <summary>
        /// The expression body creates a new Command on each read. Each execution flips IsCollapsed
        /// through the CLR setter, so it also sets isCollapsedPressed and updates the label's
        /// visibility.
        /// </summary>
        public ICommand CommentTextToggleCommand =>
        new Xamarin.Forms.Command(delegate ()
        {
            IsCollapsed = !IsCollapsed;
        });
        #endregion

        #region Override Methods
        /// <summary>
        /// Starts false and is only set to true, in the IsCollapsed setter. Once true,
        /// OnSizeAllocated stops adjusting visibility for the life of this instance.
        /// </summary>
        private bool isCollapsedPressed = false;
        /// <summary>
        /// Runs on each layout pass that assigns a size. Until IsCollapsed has been set through its
        /// setter, it re-derives the label's visibility from the editable and read-only flags.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            // The base call runs first so the layout completes before any early return.
            base.OnSizeAllocated(width, height);
            if (isCollapsedPressed)
            {
                return;
            }
            else
            {
                // Width is the width just allocated to the control, since the base call has
                // already run.
                var measureWidth = Width;
                // Measuring is skipped when the label has no text, so empty and null text never
                // reach the text meter.
                if (!string.IsNullOrEmpty(commentSmallTextLbl.Text))
                {
                    // Resolves the platform implementation of ITextMeter through DependencyService
                    // on every qualifying layout pass. A platform without a registered
                    // implementation gets null back, and the call then throws. The measurement
                    // uses a font size of 16 rather than the FontSize property.
                    DependencyService.Get<FSMobileApp.Helpers.ITextMeter>().MeasureLineCount(commentSmallTextLbl.Text, measureWidth, 16, null);
                }
                // Shows the label when the control is not editable or is read-only. For example,
                // IsEdittable true with IsReadOnly false hides it, while both true shows it.
                commentSmallTextLbl.IsVisible = !IsEdittable || IsReadOnly;
            }
        }
        #endregion
    }
}
