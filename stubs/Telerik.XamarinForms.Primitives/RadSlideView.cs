// Stand-in for Telerik UI for Xamarin (Telerik.XamarinForms.Primitives), written from this app's calls:
// RadSlideView, which shows one item of ItemsSource at a time (SelectedIndex, two-way). Nothing is drawn.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Telerik.XamarinForms.Primitives.SlideView.Commands;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    public class RadSlideView : ContentView
    {
        /// <summary>A new ItemsSource shows its slide at SelectedIndex: SlidedToIndexCommand runs as for a slide.</summary>
        public static readonly BindableProperty ItemsSourceProperty = Bindable.Create<RadSlideView, IEnumerable>(nameof(ItemsSource),
            changed: (bindable, oldValue, newValue) => ((RadSlideView)bindable).OnItemsSourceChanged(oldValue as INotifyCollectionChanged, newValue as INotifyCollectionChanged));
        public static readonly BindableProperty ItemTemplateProperty = Bindable.Create<RadSlideView, DataTemplate>(nameof(ItemTemplate));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(RadSlideView), 0, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((RadSlideView)bindable).SlidedToIndexCommand?.Execute(new SlideViewSlidedToIndexCommandContext()));
        /// <summary>Runs with a SlideViewSlidedToIndexCommandContext each time another slide is shown.</summary>
        public static readonly BindableProperty SlidedToIndexCommandProperty = Bindable.Create<RadSlideView, ICommand>(nameof(SlidedToIndexCommand));
        public static readonly BindableProperty ShowButtonsProperty = Bindable.Create<RadSlideView, bool>(nameof(ShowButtons), true);
        public static readonly BindableProperty ShowIndicatorsProperty = Bindable.Create<RadSlideView, bool>(nameof(ShowIndicators), true);
        public static readonly BindableProperty IsSwipingEnabledProperty = Bindable.Create<RadSlideView, bool>(nameof(IsSwipingEnabled), true);
        public static readonly BindableProperty SlideButtonsColorProperty = Bindable.Create<RadSlideView, Color>(nameof(SlideButtonsColor), Color.Default);
        public static readonly BindableProperty VerticalContentOptionsProperty = Bindable.Create<RadSlideView, LayoutOptions>(nameof(VerticalContentOptions), LayoutOptions.Fill);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        /// <summary>
        /// No swipe or slide button exists here, so SelectedIndex moves only when code, a two-way
        /// binding or a removal in OnItemsChanged sets it. In Telerik's control, a user's slide
        /// also moves it.
        /// </summary>
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public ICommand SlidedToIndexCommand { get => (ICommand)GetValue(SlidedToIndexCommandProperty); set => SetValue(SlidedToIndexCommandProperty, value); }
        public bool ShowButtons { get => (bool)GetValue(ShowButtonsProperty); set => SetValue(ShowButtonsProperty, value); }
        public bool ShowIndicators { get => (bool)GetValue(ShowIndicatorsProperty); set => SetValue(ShowIndicatorsProperty, value); }
        public bool IsSwipingEnabled { get => (bool)GetValue(IsSwipingEnabledProperty); set => SetValue(IsSwipingEnabledProperty, value); }
        public Color SlideButtonsColor { get => (Color)GetValue(SlideButtonsColorProperty); set => SetValue(SlideButtonsColorProperty, value); }
        public LayoutOptions VerticalContentOptions { get => (LayoutOptions)GetValue(VerticalContentOptionsProperty); set => SetValue(VerticalContentOptionsProperty, value); }

        private void OnItemsSourceChanged(INotifyCollectionChanged oldItems, INotifyCollectionChanged newItems)
        {
            if (oldItems != null)
                oldItems.CollectionChanged -= OnItemsChanged;
            if (newItems != null)
                newItems.CollectionChanged += OnItemsChanged;
            SlidedToIndexCommand?.Execute(new SlideViewSlidedToIndexCommandContext());
        }

        /// <summary>A slide removed: SelectedIndex stays inside the list and the slide now at it is shown.</summary>
        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Remove)
                return;
            var count = ((ICollection)sender).Count;
            if (SelectedIndex >= count)
                SelectedIndex = count - 1;
            else
                SlidedToIndexCommand?.Execute(new SlideViewSlidedToIndexCommandContext());
        }
    }
}

namespace Telerik.XamarinForms.Primitives.SlideView.Commands
{
    /// <summary>The parameter a slide view's command gets when it has moved to another slide.</summary>
    public class SlideViewSlidedToIndexCommandContext { }
}
