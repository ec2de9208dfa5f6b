// Stand-in for Telerik UI for Xamarin (Telerik.XamarinForms.DataControls), written from this app's calls:
// RadListView keeps its ItemsSource, templates, layout and commands; nothing is drawn. SimulateItemTap and
// SimulateItemSwipe play a user's tap or swipe on an item: the item events are raised and the
// ListViewUserCommands run with the item, as the real control does on a device.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataControls.ListView.Commands;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls
{
    /// <summary>
    /// Keeps what is set and draws nothing; ItemTapped and the swipe events are raised only by the
    /// Simulate methods, not by touch as in Telerik's control.
    /// </summary>
    public class RadListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = Bindable.Create<RadListView, IEnumerable>(nameof(ItemsSource));
        public static readonly BindableProperty ItemTemplateProperty = Bindable.Create<RadListView, DataTemplate>(nameof(ItemTemplate));
        public static readonly BindableProperty HeaderTemplateProperty = Bindable.Create<RadListView, DataTemplate>(nameof(HeaderTemplate));
        public static readonly BindableProperty GroupHeaderTemplateProperty = Bindable.Create<RadListView, DataTemplate>(nameof(GroupHeaderTemplate));
        public static readonly BindableProperty GroupFooterTemplateProperty = Bindable.Create<RadListView, DataTemplate>(nameof(GroupFooterTemplate));
        public static readonly BindableProperty ItemSwipeContentTemplateProperty = Bindable.Create<RadListView, DataTemplate>(nameof(ItemSwipeContentTemplate));
        public static readonly BindableProperty LayoutDefinitionProperty = Bindable.Create<RadListView, ListViewLayoutBase>(nameof(LayoutDefinition));
        public static readonly BindableProperty ListViewLayoutProperty = Bindable.Create<RadListView, ListViewLayoutBase>(nameof(ListViewLayout));
        public static readonly BindableProperty ItemSizeProperty = Bindable.Create<RadListView, double>(nameof(ItemSize), -1d);
        public static readonly BindableProperty IsItemSwipeEnabledProperty = Bindable.Create<RadListView, bool>(nameof(IsItemSwipeEnabled));
        public static readonly BindableProperty SwipeThresholdProperty = Bindable.Create<RadListView, double>(nameof(SwipeThreshold));
        public static readonly BindableProperty SwipeOffsetProperty = Bindable.Create<RadListView, Thickness>(nameof(SwipeOffset));
        public static readonly BindableProperty ItemStyleProperty = Bindable.Create<RadListView, ListViewItemStyle>(nameof(ItemStyle));
        public static readonly BindableProperty SelectedItemStyleProperty = Bindable.Create<RadListView, ListViewItemStyle>(nameof(SelectedItemStyle));
        public static readonly BindableProperty PressedItemStyleProperty = Bindable.Create<RadListView, ListViewItemStyle>(nameof(PressedItemStyle));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public DataTemplate GroupFooterTemplate { get => (DataTemplate)GetValue(GroupFooterTemplateProperty); set => SetValue(GroupFooterTemplateProperty, value); }
        public DataTemplate ItemSwipeContentTemplate { get => (DataTemplate)GetValue(ItemSwipeContentTemplateProperty); set => SetValue(ItemSwipeContentTemplateProperty, value); }
        public ListViewLayoutBase LayoutDefinition { get => (ListViewLayoutBase)GetValue(LayoutDefinitionProperty); set => SetValue(LayoutDefinitionProperty, value); }
        public ListViewLayoutBase ListViewLayout { get => (ListViewLayoutBase)GetValue(ListViewLayoutProperty); set => SetValue(ListViewLayoutProperty, value); }
        public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }
        public bool IsItemSwipeEnabled { get => (bool)GetValue(IsItemSwipeEnabledProperty); set => SetValue(IsItemSwipeEnabledProperty, value); }
        public double SwipeThreshold { get => (double)GetValue(SwipeThresholdProperty); set => SetValue(SwipeThresholdProperty, value); }
        public Thickness SwipeOffset { get => (Thickness)GetValue(SwipeOffsetProperty); set => SetValue(SwipeOffsetProperty, value); }
        public ListViewItemStyle ItemStyle { get => (ListViewItemStyle)GetValue(ItemStyleProperty); set => SetValue(ItemStyleProperty, value); }
        public ListViewItemStyle SelectedItemStyle { get => (ListViewItemStyle)GetValue(SelectedItemStyleProperty); set => SetValue(SelectedItemStyleProperty, value); }
        public ListViewItemStyle PressedItemStyle { get => (ListViewItemStyle)GetValue(PressedItemStyleProperty); set => SetValue(PressedItemStyleProperty, value); }

        /// <summary>Commands run on the list's actions; each takes the list's BindingContext.</summary>
        public ObservableCollection<ListViewCommand> Commands { get; } = new ObservableCollection<ListViewCommand>();

        public event EventHandler<ItemTapEventArgs> ItemTapped;
        public event EventHandler<ItemSwipeStartingEventArgs> ItemSwipeStarting;
        public event EventHandler<ItemSwipingEventArgs> ItemSwiping;
        public event EventHandler<ItemSwipeCompletedEventArgs> ItemSwipeCompleted;

        public RadListView()
        {
            Commands.CollectionChanged += (s, e) =>
            {
                foreach (var command in e.NewItems?.OfType<ListViewCommand>() ?? Enumerable.Empty<ListViewCommand>())
                    SetInheritedBindingContext(command, BindingContext);
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var command in Commands) SetInheritedBindingContext(command, BindingContext);
        }

        /// <summary>Closes the open swipe of an item.</summary>
        public void EndItemSwipe(bool isAnimated = true)
            => SwipeOffset = default(Thickness);

        /// <summary>Plays a tap on the item: raises ItemTapped, then runs the ItemTap commands with an ItemTapCommandContext.</summary>
        public void SimulateItemTap(object item)
        {
            ItemTapped?.Invoke(this, new ItemTapEventArgs(item));
            Run(ListViewCommandId.ItemTap, new ItemTapCommandContext { Item = item });
        }

        /// <summary>Plays a swipe of the item by the offset (negative: to the left): starting, swiping, completed.</summary>
        public void SimulateItemSwipe(object item, double offset)
        {
            // Raises all three events for any offset, ignoring SwipeThreshold, and leaves no item
            // swiped open; the Telerik control keeps an item open only when it is dragged past the
            // threshold.
            if (!IsItemSwipeEnabled) return;
            ItemSwipeStarting?.Invoke(this, new ItemSwipeStartingEventArgs(item));
            ItemSwiping?.Invoke(this, new ItemSwipingEventArgs(item, offset));
            ItemSwipeCompleted?.Invoke(this, new ItemSwipeCompletedEventArgs(item));
        }

        void Run(ListViewCommandId id, object context)
        {
            foreach (var command in Commands.OfType<ListViewUserCommand>().Where(c => c.Id == id).ToList())
                if (command.Command?.CanExecute(context) == true) command.Command.Execute(context);
        }
    }
}
