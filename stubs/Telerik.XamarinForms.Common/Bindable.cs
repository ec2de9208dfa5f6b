// Stand-in for Telerik UI for Xamarin (Telerik.XamarinForms.Common), written from this app's calls.
// The app calls nothing of this assembly itself; it holds the helper the other stand-ins share
// (not Telerik API): short creation of real BindableProperty fields.
using System.Runtime.CompilerServices;
using Xamarin.Forms;

[assembly: InternalsVisibleTo("Telerik.XamarinForms.Primitives")]
[assembly: InternalsVisibleTo("Telerik.XamarinForms.Input")]
[assembly: InternalsVisibleTo("Telerik.XamarinForms.DataControls")]

namespace Telerik.XamarinForms.Common
{
    internal static class Bindable
    {
        public static BindableProperty Create<TOwner, T>(string name, T defaultValue = default, BindingMode mode = BindingMode.OneWay,
            BindableProperty.BindingPropertyChangedDelegate changed = null)
            => BindableProperty.Create(name, typeof(T), typeof(TOwner), defaultValue, mode, propertyChanged: changed);

        public static BindableProperty Attached<TOwner, T>(string name, T defaultValue = default,
            BindableProperty.BindingPropertyChangedDelegate changed = null)
            => BindableProperty.CreateAttached(name, typeof(T), typeof(TOwner), defaultValue, propertyChanged: changed);
    }
}
