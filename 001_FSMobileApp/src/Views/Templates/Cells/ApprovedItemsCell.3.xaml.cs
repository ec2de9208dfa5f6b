using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace FSMobileApp.Views.Templates.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApprovedItemsCell : ContentView
    {

        public static readonly BindableProperty OpenNoteCommandProperty =
            BindableProperty.Create("OpenNoteCommand", typeof(ICommand), typeof(ApprovedItemsCell), null, BindingMode.TwoWay, null);

        public static readonly BindableProperty EditableProperty =
            BindableProperty.Create("Editable", typeof(bool), typeof(ApprovedItemsCell), null, BindingMode.TwoWay, null);

        public static readonly BindableProperty StatusActionVisibleProperty =
            BindableProperty.Create("StatusActionVisible", typeof(bool), typeof(ApprovedItemsCell), defaultValue: true, BindingMode.TwoWay, propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (newVal is bool isActionVisible)
                {
                    // Only a false value changes the layout. A zero column width frees that space
                    // for the other columns, and hiding the container keeps its content from
                    // drawing.
                    if (isActionVisible == false)
                    {
                        (bindable as ApprovedItemsCell).StatusActionGridColumn.Width = 0;
                        (bindable as ApprovedItemsCell).StatusActionContainer.IsVisible = false;
                    }
                }

            });

        public static readonly BindableProperty ChangeWidthProperty =
            BindableProperty.Create("ChangeWidth", typeof(double), typeof(ApprovedItemsCell), defaultValue: DeviceDisplay.MainDisplayInfo.Width, BindingMode.TwoWay, propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (bindable is ApprovedItemsCell && newVal is double width)
                {

                }

            });

        public ApprovedItemsCell()
        {
            InitializeComponent();

            // This runs after InitializeComponent because the XAML-built fields are null before
            // it; stackList is taken out of the inner grid for every instance.
            GridInnerLayout.Children.Remove(stackList);

            // On desktop platforms the counter and status labels get a one-unit top margin.
            if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.UWP || DeviceInfo.Platform == DevicePlatform.macOS)
            {
                LabelCounter.Margin = new Thickness(0, 1, 0, 0);
                WorkStatus.Margin = new Thickness(0, 1, 0, 0);
            }
        }
    }
}
