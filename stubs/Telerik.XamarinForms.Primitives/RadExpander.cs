// Stand-in for Telerik UI for Xamarin (Telerik.XamarinForms.Primitives), written from this app's calls:
// RadExpander (Content below a Header, IsExpanded) and its ExpanderHeader. Nothing is drawn.
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    public class RadExpander : ContentView
    {
        public static readonly BindableProperty HeaderProperty = Bindable.Create<RadExpander, ExpandableViewHeader>(nameof(Header), null, BindingMode.OneWay, OnHeaderChanged);
        public static readonly BindableProperty IsExpandedProperty = Bindable.Create<RadExpander, bool>(nameof(IsExpanded), false, BindingMode.TwoWay);
        public static readonly BindableProperty BorderColorProperty = Bindable.Create<RadExpander, Color>(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty BorderThicknessProperty = Bindable.Create<RadExpander, Thickness>(nameof(BorderThickness));

        public ExpandableViewHeader Header { get => (ExpandableViewHeader)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        /// <summary>
        /// IsExpanded only holds its value here: Content stays in place whether it is true or
        /// false, and nothing toggles it when the header is tapped. Telerik's expander shows or
        /// hides Content and toggles this property on a header tap.
        /// </summary>
        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }

        static void OnHeaderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var expander = (RadExpander)bindable;
            if (oldValue is ExpandableViewHeader old && old.Parent == expander) old.Parent = null;
            if (newValue is ExpandableViewHeader header) { header.Parent = expander; SetInheritedBindingContext(header, expander.BindingContext); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Header != null) SetInheritedBindingContext(Header, BindingContext);
        }
    }

    public class ExpandableViewHeader : ContentView
    {
        public static readonly BindableProperty IndicatorColorProperty = Bindable.Create<ExpandableViewHeader, Color>(nameof(IndicatorColor), Color.Default);
        public static readonly BindableProperty BorderColorProperty = Bindable.Create<ExpandableViewHeader, Color>(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty BorderThicknessProperty = Bindable.Create<ExpandableViewHeader, Thickness>(nameof(BorderThickness));

        public Color IndicatorColor { get => (Color)GetValue(IndicatorColorProperty); set => SetValue(IndicatorColorProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
    }

    public class ExpanderHeader : ExpandableViewHeader { }
}
