// Stand-in for Telerik UI for Xamarin (Telerik.XamarinForms.Primitives), written from this app's calls:
// RadBorder, a content view with a border (the values are kept; nothing is drawn).
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    public class RadBorder : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = Bindable.Create<RadBorder, Color>(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty BorderThicknessProperty = Bindable.Create<RadBorder, Thickness>(nameof(BorderThickness));
        public static readonly BindableProperty CornerRadiusProperty = Bindable.Create<RadBorder, Thickness>(nameof(CornerRadius));

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }
}
