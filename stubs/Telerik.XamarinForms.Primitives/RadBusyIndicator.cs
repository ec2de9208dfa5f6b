// Stand-in for Telerik UI for Xamarin (Telerik.XamarinForms.Primitives), written from this app's calls:
// RadBusyIndicator, a content view that says whether it is busy. No animation is drawn.
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    /// <summary>
    /// Only Animation4 exists here. Telerik's AnimationType offers a range of numbered built-in
    /// animations and a Custom value.
    /// </summary>
    public enum AnimationType { Animation4 }

    public class RadBusyIndicator : ContentView
    {
        public static readonly BindableProperty IsBusyProperty = Bindable.Create<RadBusyIndicator, bool>(nameof(IsBusy));
        public static readonly BindableProperty BusyContentProperty = Bindable.Create<RadBusyIndicator, View>(nameof(BusyContent));
        public static readonly BindableProperty BusyContentTemplateProperty = Bindable.Create<RadBusyIndicator, ControlTemplate>(nameof(BusyContentTemplate));
        public static readonly BindableProperty AnimationTypeProperty = Bindable.Create<RadBusyIndicator, AnimationType>(nameof(AnimationType));
        public static readonly BindableProperty AnimationContentColorProperty = Bindable.Create<RadBusyIndicator, Color>(nameof(AnimationContentColor), Color.Default);
        public static readonly BindableProperty AnimationContentWidthRequestProperty = Bindable.Create<RadBusyIndicator, double>(nameof(AnimationContentWidthRequest), -1d);
        public static readonly BindableProperty AnimationContentHeightRequestProperty = Bindable.Create<RadBusyIndicator, double>(nameof(AnimationContentHeightRequest), -1d);

        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public View BusyContent { get => (View)GetValue(BusyContentProperty); set => SetValue(BusyContentProperty, value); }
        public ControlTemplate BusyContentTemplate { get => (ControlTemplate)GetValue(BusyContentTemplateProperty); set => SetValue(BusyContentTemplateProperty, value); }
        public AnimationType AnimationType { get => (AnimationType)GetValue(AnimationTypeProperty); set => SetValue(AnimationTypeProperty, value); }
        public Color AnimationContentColor { get => (Color)GetValue(AnimationContentColorProperty); set => SetValue(AnimationContentColorProperty, value); }
        public double AnimationContentWidthRequest { get => (double)GetValue(AnimationContentWidthRequestProperty); set => SetValue(AnimationContentWidthRequestProperty, value); }
        public double AnimationContentHeightRequest { get => (double)GetValue(AnimationContentHeightRequestProperty); set => SetValue(AnimationContentHeightRequestProperty, value); }
    }
}
