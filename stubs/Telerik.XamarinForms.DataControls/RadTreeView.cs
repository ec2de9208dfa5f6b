// Stand-in for Telerik UI for Xamarin (Telerik.XamarinForms.DataControls), written from this app's calls:
// RadTreeView keeps its ItemsSource, descriptors and checked items; nothing is drawn. SimulateItemTap
// plays a user's tap on an item: it expands or collapses the item and raises ItemExpanded / ItemCollapsed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataControls.TreeView;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls
{
    public enum CheckBoxMode { None, Individual }

    /// <summary>
    /// This stub only stores what it is given. It builds no item views from ItemsSource and
    /// Descriptors, and CheckBoxMode adds no check boxes. Telerik's tree view draws an item for
    /// each data object, using the descriptor whose TargetType matches.
    /// </summary>
    public class RadTreeView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = Bindable.Create<RadTreeView, IEnumerable>(nameof(ItemsSource));
        public static readonly BindableProperty CheckBoxModeProperty = Bindable.Create<RadTreeView, CheckBoxMode>(nameof(CheckBoxMode));
        public static readonly BindableProperty ItemStyleProperty = Bindable.Create<RadTreeView, TreeViewItemStyle>(nameof(ItemStyle));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public CheckBoxMode CheckBoxMode { get => (CheckBoxMode)GetValue(CheckBoxModeProperty); set => SetValue(CheckBoxModeProperty, value); }
        public TreeViewItemStyle ItemStyle { get => (TreeViewItemStyle)GetValue(ItemStyleProperty); set => SetValue(ItemStyleProperty, value); }

        /// <summary>How items of each type show and where their children are.</summary>
        public ObservableCollection<TreeViewDescriptor> Descriptors { get; } = new ObservableCollection<TreeViewDescriptor>();

        public ObservableCollection<object> CheckedItems { get; } = new ObservableCollection<object>();

        public event EventHandler<TreeViewItemEventArgs> ItemExpanded;
        public event EventHandler<TreeViewItemEventArgs> ItemCollapsed;

        readonly HashSet<object> expanded = new HashSet<object>();

        public void CheckItem(object item) { if (!CheckedItems.Contains(item)) CheckedItems.Add(item); }

        public void UncheckItem(object item) => CheckedItems.Remove(item);

        /// <summary>Plays a tap on the item: a collapsed item expands, an expanded one collapses.</summary>
        public void SimulateItemTap(object item)
        {
            // This call stands in for a user's tap, which Telerik's tree view handles by itself.
            // Here expansion lives only in the private set and is not checked against Descriptors
            // or children, so the first call for any item, even one with no children, raises
            // ItemExpanded.
            if (expanded.Add(item)) ItemExpanded?.Invoke(this, new TreeViewItemEventArgs(item));
            else { expanded.Remove(item); ItemCollapsed?.Invoke(this, new TreeViewItemEventArgs(item)); }
        }
    }

    public class TreeViewDescriptor : BindableObject
    {
        public static readonly BindableProperty ItemTemplateProperty = Bindable.Create<TreeViewDescriptor, DataTemplate>(nameof(ItemTemplate));

        public Type TargetType { get; set; }
        public string DisplayMemberPath { get; set; }
        public string ItemsSourcePath { get; set; }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
    }
}

namespace Telerik.XamarinForms.DataControls.TreeView
{
    public class TreeViewItemEventArgs : EventArgs
    {
        public TreeViewItemEventArgs(object item) => Item = item;
        public object Item { get; }
    }

    public class TreeViewItemStyle : BindableObject
    {
        public static readonly BindableProperty BorderLocationProperty = Bindable.Create<TreeViewItemStyle, BorderLocation>(nameof(BorderLocation));

        public BorderLocation BorderLocation { get => (BorderLocation)GetValue(BorderLocationProperty); set => SetValue(BorderLocationProperty, value); }
    }

    /// <summary>Indents a tree item by its level (an int): Thickness(level * 20, 0, 0, 0).</summary>
    public class LevelToMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => new Thickness((value is int level ? level : 0) * 20, 0, 0, 0);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>The text of a tree item.</summary>
    public class ItemText : Label { }

    /// <summary>The expand / collapse mark of a tree item.</summary>
    public class ExpandCollapseIndicator : Label
    {
        public static readonly BindableProperty IsExpandedProperty = Bindable.Create<ExpandCollapseIndicator, bool>(nameof(IsExpanded));
        public static readonly BindableProperty IsLeafProperty = Bindable.Create<ExpandCollapseIndicator, bool>(nameof(IsLeaf));
        public static readonly BindableProperty IsLoadingProperty = Bindable.Create<ExpandCollapseIndicator, bool>(nameof(IsLoading));
        public static readonly BindableProperty IsLoadOnDemandEnabledProperty = Bindable.Create<ExpandCollapseIndicator, bool>(nameof(IsLoadOnDemandEnabled));

        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
        public bool IsLeaf { get => (bool)GetValue(IsLeafProperty); set => SetValue(IsLeafProperty, value); }
        public bool IsLoading { get => (bool)GetValue(IsLoadingProperty); set => SetValue(IsLoadingProperty, value); }
        public bool IsLoadOnDemandEnabled { get => (bool)GetValue(IsLoadOnDemandEnabledProperty); set => SetValue(IsLoadOnDemandEnabledProperty, value); }
    }
}
