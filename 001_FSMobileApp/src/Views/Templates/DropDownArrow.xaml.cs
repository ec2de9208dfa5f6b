/*
 * Drop-down header view with bindable Text, IsTextPresent and IsExpand properties, each setter
 * storing through its BindableProperty and then raising a change notification. A click on
 * ButtonExpand flips IsExpand and rotates LabelExpand to -90 degrees when collapsed or 0 when
 * expanded.
 */
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DropDownArrow : ContentView
    {
        /// <summary>
        /// Two-way by default, so changes to Text flow back to a bound source; the default value is
        /// null.
        /// </summary>
        public static BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(DropDownArrow), null, BindingMode.TwoWay);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
            }
        }

        public static BindableProperty IsTextPresentProperty =
            BindableProperty.Create(nameof(IsTextPresent), typeof(bool), typeof(DropDownArrow));
        public bool IsTextPresent
        {
            get { return (bool)GetValue(IsTextPresentProperty); }
            set
            {
                SetValue(IsTextPresentProperty, value);
                OnPropertyChanged(nameof(IsTextPresent));
            }
        }

        public static BindableProperty IsExpandProperty =
            BindableProperty.Create(nameof(IsExpand), typeof(bool), typeof(DropDownArrow), false, BindingMode.OneWay);
        public bool IsExpand
        {
            get { return (bool)GetValue(IsExpandProperty); }
            set
            {
                SetValue(IsExpandProperty, value);
                OnPropertyChanged(nameof(IsExpand));
            }
        }



        public DropDownArrow()
        {
            InitializeComponent();
            // Matches the collapsed starting state, since IsExpand defaults to false.
            LabelExpand.Rotation = -90;
            ButtonExpand.Clicked += ButtonExpand_Clicked;
        }

        void ButtonExpand_Clicked(object sender, System.EventArgs e)
        {
            // The rotation is derived from the new value, so false to true gives 0 and true to
            // false gives -90.
            IsExpand = !IsExpand;
            LabelExpand.Rotation = IsExpand ? 0 : -90;
        }
    }
}
