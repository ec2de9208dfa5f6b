/*
 * A deletion confirmation view whose title, message, button text, target item, visibility and
 * commands come from bindable properties, so a page can bind them from its view model. Changes to
 * the width property are pushed into the inner grid's WidthRequest. ShowPopup binds two-way by
 * default, so changes made on this view also reach the bound source. The constructor builds the
 * XAML content first and then configures the popup's placement.
 */
using FSMobileApp.Extension;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeletePopupTemplate : ContentView
    {
        /// <summary>
        /// The default width is read from DeviceDisplay once, when this static field is
        /// initialised, so later display changes don't alter the default.
        /// </summary>
        public static readonly BindableProperty ChangeWidthProperty = BindableProperty.Create(nameof(ChangeWidth),
                                                                                              typeof(double),
                                                                                              typeof(DeletePopupTemplate),
                                                                                              DeviceDisplay.MainDisplayInfo.Width,
                                                                                              BindingMode.OneWay,
                                                                                              null,
                                                                                              (bindable, oldVal, newVal) =>
                                                                                              {
                                                                                                  // The callback runs only when the value changes, not
                                                                                                  // for the default, so the grid keeps its XAML width
                                                                                                  // until ChangeWidth is set. The cast and the pattern
                                                                                                  // match skip other objects and non-double values;
                                                                                                  // setting 320 gives GridInnerLayout a WidthRequest
                                                                                                  // of 320.
                                                                                                  var popupContentLayout = bindable as DeletePopupTemplate;
                                                                                                  if (popupContentLayout != null && newVal is double popupWidth)
                                                                                                      popupContentLayout.GridInnerLayout.WidthRequest = popupWidth;
                                                                                              });
        /// <summary>
        /// These OneWay properties have no change callbacks, so their values reach the UI only
        /// through bindings that read them.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(DeletePopupTemplate), string.Empty, BindingMode.OneWay, null, null);
        public static readonly BindableProperty CancelButtonTitleProperty = BindableProperty.Create(nameof(CancelButtonTitle), typeof(string), typeof(DeletePopupTemplate), string.Empty, BindingMode.OneWay, null, null);
        /// <summary>
        /// Typed as object with a null default, so any item can be carried through to the delete
        /// action unchanged.
        /// </summary>
        public static readonly BindableProperty ItemToDeleteProperty = BindableProperty.Create(nameof(ItemToDelete), typeof(object), typeof(DeletePopupTemplate), null, BindingMode.OneWay, null, null);
        public static readonly BindableProperty MessageProperty = BindableProperty.Create(nameof(Message), typeof(string), typeof(DeletePopupTemplate), string.Empty, BindingMode.OneWay, null, null);
        public static readonly BindableProperty IsDeleteVisibleProperty = BindableProperty.Create(nameof(IsDeleteVisible), typeof(bool), typeof(DeletePopupTemplate), false, BindingMode.OneWay, null, null);
        public static readonly BindableProperty TargetViewProperty = BindableProperty.Create(nameof(TargetView), typeof(ContentView), typeof(DeletePopupTemplate), null, BindingMode.OneWay, null, null);
        /// <summary>
        /// Unlike the other properties, this one defaults to TwoWay, so a change made on this view
        /// is written back to the bound source.
        /// </summary>
        public static readonly BindableProperty ShowPopupProperty = BindableProperty.Create(nameof(ShowPopup), typeof(bool), typeof(DeletePopupTemplate), false, BindingMode.TwoWay);

        /// <summary>
        /// No default is given for either command, so each is null until set or bound.
        /// </summary>
        public static readonly BindableProperty DeleteCommandProperty =
             BindableProperty.Create(nameof(DeleteCommand), typeof(ICommand), typeof(DeletePopupTemplate));

        public static readonly BindableProperty CancelCommandProperty =
             BindableProperty.Create(nameof(CancelCommand), typeof(ICommand), typeof(DeletePopupTemplate));

        public double ChangeWidth
        {
            get => (double)GetValue(ChangeWidthProperty);
            set => SetValue(ChangeWidthProperty, value);
        }
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                // Bindings call SetValue directly and bypass this setter, so the OnPropertyChanged
                // call below runs only when code assigns the property.
                SetValue(TitleProperty, value);
                OnPropertyChanged(nameof(Title));
            }
        }
        public string CancelButtonTitle
        {
            get => (string)GetValue(CancelButtonTitleProperty);
            set
            {
                SetValue(CancelButtonTitleProperty, value);
                OnPropertyChanged(nameof(CancelButtonTitle));
            }
        }
        public object ItemToDelete
        {
            get => GetValue(ItemToDeleteProperty);
            set
            {
                SetValue(ItemToDeleteProperty, value);
                OnPropertyChanged(nameof(ItemToDelete));
            }
        }
        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set
            {
                SetValue(MessageProperty, value);
                OnPropertyChanged(nameof(Message));
            }
        }
        public bool IsDeleteVisible
        {
            get => (bool)GetValue(IsDeleteVisibleProperty);
            set
            {
                SetValue(IsDeleteVisibleProperty, value);
                OnPropertyChanged(nameof(IsDeleteVisible));
            }
        }
        public ContentView TargetView
        {
            get => (ContentView)GetValue(TargetViewProperty);
            set
            {
                SetValue(TargetViewProperty, value);
                OnPropertyChanged(nameof(TargetView));
            }
        }
        /// <summary>
        /// Only the getter and SetValue are used here, so changes rely on the notification that
        /// SetValue itself raises.
        /// </summary>
        public bool ShowPopup
        {
            get => (bool)GetValue(ShowPopupProperty);
            set => SetValue(ShowPopupProperty, value);
        }
        public ICommand DeleteCommand
        {
            get => (ICommand)GetValue(DeleteCommandProperty);
            set => SetValue(DeleteCommandProperty, value);
        }

        public ICommand CancelCommand
        {
            get => (ICommand)GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }

        public DeletePopupTemplate()
        {
            // This must come first, because the popup and GridInnerLayout fields are created from
            // the XAML here and would be null before it.
            InitializeComponent();
            popup.Placement = Telerik.XamarinForms.Primitives.PlacementMode.Center;
            // TargetView is read during construction, before any binding or setter can run, so
            // this assigns its default of null. Nothing updates PlacementTarget when TargetView
            // changes later.
            popup.PlacementTarget = TargetView;
        }
    }
}
