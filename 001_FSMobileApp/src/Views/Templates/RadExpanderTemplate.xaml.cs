/*
 * Extends a Telerik RadExpander with four bindable properties for a header: title, count text, a
 * style for the count label and a view for the header's left side. Its XAML can bind to these
 * because the constructor makes the control its own binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadExpanderTemplate : Telerik.XamarinForms.Primitives.RadExpander
    {
        public string Title
        {
            set
            {
                SetValue(TitleProperty, value);
                // Raises the change notification again after SetValue, so listeners are notified
                // even when the same title is assigned.
                OnPropertyChanged("Title");


            }
            get { return (string)GetValue(TitleProperty); }
        }
        /// <summary>
        /// All four properties default to null and bind two-way by default, so a change made inside
        /// the template flows back to the consumer's source.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(RadExpanderTemplate), null, BindingMode.TwoWay);


        public Style CountLabelStyle
        {
            set
            {
                SetValue(CountLabelStyleProperty, value);
            }
            get { return (Style)GetValue(CountLabelStyleProperty); }
        }
        public static readonly BindableProperty CountLabelStyleProperty = BindableProperty.Create("CountLabelStyle", typeof(Style), typeof(RadExpanderTemplate), null, BindingMode.TwoWay);


        public string CountText
        {
            set
            {
                SetValue(CountTextProperty, value); OnPropertyChanged("CountText");

            }
            get { return (string)GetValue(CountTextProperty); }
        }
        public static readonly BindableProperty CountTextProperty = BindableProperty.Create("CountText", typeof(string), typeof(RadExpanderTemplate), null, BindingMode.TwoWay);


        public View HeaderLeftContent
        {
            set
            {
                SetValue(HeaderLeftContentProperty, value);
            }
            get { return (View)GetValue(HeaderLeftContentProperty); }
        }
        public static readonly BindableProperty HeaderLeftContentProperty = BindableProperty.Create("HeaderLeftContent", typeof(View), typeof(RadExpanderTemplate), null, BindingMode.TwoWay);

        public RadExpanderTemplate()
        {
            InitializeComponent();
            // Bindings in the template's XAML resolve against these properties only while the
            // binding context stays this control; assigning another BindingContext would redirect
            // them.
            BindingContext = this;
        }
    }
}
