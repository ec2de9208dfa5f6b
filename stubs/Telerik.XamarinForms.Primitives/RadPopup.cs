// Stand-in for Telerik UI for Xamarin (Telerik.XamarinForms.Primitives), written from this app's calls:
// RadPopup. A popup is attached to a host element (RadPopup.Popup), takes the host's BindingContext,
// and holds its Content; IsOpen (two-way) says whether it is shown. Nothing is drawn.
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    public enum PlacementMode { Center, Bottom, Left }

    public enum PopupAnimationType { Zoom }

    public abstract class PopupBase : ContentView
    {
        public static readonly BindableProperty IsOpenProperty = Bindable.Create<PopupBase, bool>(nameof(IsOpen), false, BindingMode.TwoWay);
        public static readonly BindableProperty IsModalProperty = Bindable.Create<PopupBase, bool>(nameof(IsModal));
        public static readonly BindableProperty PlacementProperty = Bindable.Create<PopupBase, PlacementMode>(nameof(Placement), PlacementMode.Center);
        public static readonly BindableProperty PlacementTargetProperty = Bindable.Create<PopupBase, View>(nameof(PlacementTarget));
        public static readonly BindableProperty AnimationTypeProperty = Bindable.Create<PopupBase, PopupAnimationType>(nameof(AnimationType));
        public static readonly BindableProperty AnimationDurationProperty = Bindable.Create<PopupBase, int>(nameof(AnimationDuration));
        public static readonly BindableProperty OutsideBackgroundColorProperty = Bindable.Create<PopupBase, Color>(nameof(OutsideBackgroundColor), Color.Default);

        /// <summary>
        /// IsOpen only holds its value here, so setting it shows nothing. With IsModal false,
        /// nothing sets it back to false on a tap outside the popup, as Telerik's popup does.
        /// </summary>
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public bool IsModal { get => (bool)GetValue(IsModalProperty); set => SetValue(IsModalProperty, value); }
        public PlacementMode Placement { get => (PlacementMode)GetValue(PlacementProperty); set => SetValue(PlacementProperty, value); }
        public View PlacementTarget { get => (View)GetValue(PlacementTargetProperty); set => SetValue(PlacementTargetProperty, value); }
        public PopupAnimationType AnimationType { get => (PopupAnimationType)GetValue(AnimationTypeProperty); set => SetValue(AnimationTypeProperty, value); }
        public int AnimationDuration { get => (int)GetValue(AnimationDurationProperty); set => SetValue(AnimationDurationProperty, value); }
        public Color OutsideBackgroundColor { get => (Color)GetValue(OutsideBackgroundColorProperty); set => SetValue(OutsideBackgroundColorProperty, value); }
    }

    public class RadPopup : PopupBase
    {
        /// <summary>Attached to the element the popup belongs to; the popup follows that element's BindingContext.</summary>
        public static readonly BindableProperty PopupProperty = Bindable.Attached<RadPopup, RadPopup>("Popup", null, OnPopupChanged);

        public static RadPopup GetPopup(BindableObject host) => (RadPopup)host.GetValue(PopupProperty);
        public static void SetPopup(BindableObject host, RadPopup popup) => host.SetValue(PopupProperty, popup);

        BindableObject host;

        static void OnPopupChanged(BindableObject host, object oldValue, object newValue)
        {
            if (oldValue is RadPopup old && old.host == host) { host.BindingContextChanged -= old.OnHostBindingContextChanged; old.host = null; }
            if (newValue is RadPopup popup)
            {
                popup.host = host;
                host.BindingContextChanged += popup.OnHostBindingContextChanged;
                if (host is Element element && popup.Parent == null) popup.Parent = element;
                SetInheritedBindingContext(popup, host.BindingContext);
            }
        }

        void OnHostBindingContextChanged(object sender, System.EventArgs e) => SetInheritedBindingContext(this, host?.BindingContext);
    }
}
