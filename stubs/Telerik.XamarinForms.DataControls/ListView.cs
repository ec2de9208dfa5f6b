// Stand-in for Telerik UI for Xamarin (Telerik.XamarinForms.DataControls), written from this app's calls:
// the RadListView pieces of Telerik.XamarinForms.DataControls.ListView: cells, item styles, layouts,
// item event arguments and the load-on-demand collection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls.ListView
{
    /// <summary>A list row made of a View (its content property).</summary>
    public class ListViewTemplateCell : ViewCell { }

    /// <summary>
    /// Holds only None, where the Telerik enum also names the sides on which an item border is
    /// drawn.
    /// </summary>
    public enum BorderLocation { None }

    public class ListViewItemStyle : BindableObject
    {
        public static readonly BindableProperty BackgroundColorProperty = Bindable.Create<ListViewItemStyle, Color>(nameof(BackgroundColor), Color.Default);
        public static readonly BindableProperty BorderLocationProperty = Bindable.Create<ListViewItemStyle, BorderLocation>(nameof(BorderLocation));

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public BorderLocation BorderLocation { get => (BorderLocation)GetValue(BorderLocationProperty); set => SetValue(BorderLocationProperty, value); }
    }

    public abstract class ListViewLayoutBase : BindableObject
    {
        public static readonly BindableProperty ItemLengthProperty = Bindable.Create<ListViewLayoutBase, double>(nameof(ItemLength), -1d);
        public static readonly BindableProperty HorizontalItemSpacingProperty = Bindable.Create<ListViewLayoutBase, double>(nameof(HorizontalItemSpacing));
        public static readonly BindableProperty VerticalItemSpacingProperty = Bindable.Create<ListViewLayoutBase, double>(nameof(VerticalItemSpacing));

        public double ItemLength { get => (double)GetValue(ItemLengthProperty); set => SetValue(ItemLengthProperty, value); }
        public double HorizontalItemSpacing { get => (double)GetValue(HorizontalItemSpacingProperty); set => SetValue(HorizontalItemSpacingProperty, value); }
        public double VerticalItemSpacing { get => (double)GetValue(VerticalItemSpacingProperty); set => SetValue(VerticalItemSpacingProperty, value); }
    }

    public class ListViewLinearLayout : ListViewLayoutBase { }

    public class ListViewGridLayout : ListViewLayoutBase
    {
        public static readonly BindableProperty SpanCountProperty = Bindable.Create<ListViewGridLayout, int>(nameof(SpanCount), 2);

        public int SpanCount { get => (int)GetValue(SpanCountProperty); set => SetValue(SpanCountProperty, value); }
    }

    public class ItemTapEventArgs : EventArgs
    {
        public ItemTapEventArgs(object item) => Item = item;
        public object Item { get; }
    }

    public class ItemSwipeStartingEventArgs : EventArgs
    {
        public ItemSwipeStartingEventArgs(object item) => Item = item;
        public object Item { get; }
    }

    public class ItemSwipingEventArgs : EventArgs
    {
        public ItemSwipingEventArgs(object item, double offset) { Item = item; Offset = offset; }
        public object Item { get; }
        /// <summary>How far the item has moved; negative to the left.</summary>
        public double Offset { get; }
    }

    public class ItemSwipeCompletedEventArgs : EventArgs
    {
        public ItemSwipeCompletedEventArgs(object item) => Item = item;
        public object Item { get; }
    }

    /// <summary>Items that a list view asks for more of when it reaches the end; LoadMore plays that request.</summary>
    public class ListViewLoadOnDemandCollection : ObservableCollection<object>
    {
        readonly Func<CancellationToken, IEnumerable<object>> loadMore;

        public ListViewLoadOnDemandCollection(Func<CancellationToken, IEnumerable<object>> loadMore) => this.loadMore = loadMore;

        /// <summary>
        /// Runs the loader synchronously on the caller's thread, and only when this is called,
        /// appending each item and treating a null result as none; the Telerik collection starts
        /// the load itself, on a background thread, when the list view reaches its end.
        /// </summary>
        public void LoadMore(CancellationToken cancellationToken = default)
        {
            foreach (var item in loadMore(cancellationToken) ?? new object[0]) Add(item);
        }
    }
}

namespace Telerik.XamarinForms.DataControls.ListView.Commands
{
    /// <summary>
    /// Only ItemTap exists here; the Telerik enum also lists other list view actions, such as load
    /// on demand.
    /// </summary>
    public enum ListViewCommandId { ItemTap }

    public abstract class ListViewCommand : BindableObject
    {
        public ListViewCommandId Id { get; set; }
    }

    /// <summary>Runs Command when the list view action Id happens (ItemTap: with an ItemTapCommandContext).</summary>
    public class ListViewUserCommand : ListViewCommand
    {
        public static readonly BindableProperty CommandProperty = Bindable.Create<ListViewUserCommand, System.Windows.Input.ICommand>(nameof(Command));

        public System.Windows.Input.ICommand Command { get => (System.Windows.Input.ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    }

    public class ItemTapCommandContext
    {
        public object Item { get; set; }
    }
}
