// Stand-in for Telerik UI for Xamarin (Telerik.XamarinForms.Input), written from this app's calls:
// RadButton, a Xamarin.Forms Button (Clicked, Command, Text, ...) with content alignment.
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    public class RadButton : Button
    {
        public static readonly BindableProperty HorizontalContentAlignmentProperty = Bindable.Create<RadButton, TextAlignment>(nameof(HorizontalContentAlignment), TextAlignment.Center);
        public static readonly BindableProperty VerticalContentAlignmentProperty = Bindable.Create<RadButton, TextAlignment>(nameof(VerticalContentAlignment), TextAlignment.Center);

        public TextAlignment HorizontalContentAlignment { get => (TextAlignment)GetValue(HorizontalContentAlignmentProperty); set => SetValue(HorizontalContentAlignmentProperty, value); }
        public TextAlignment VerticalContentAlignment { get => (TextAlignment)GetValue(VerticalContentAlignmentProperty); set => SetValue(VerticalContentAlignmentProperty, value); }
    }
}
