// Stand-in for Telerik UI for Xamarin (Telerik.XamarinForms.DataControls), written from this app's calls:
// RadDataGrid keeps its ItemsSource, columns and settings; nothing is drawn.
using System.Collections;
using System.Collections.ObjectModel;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls
{
    /// <summary>
    /// These enums hold only the values this app sets; Telerik's define more, such as Multiple
    /// selection and horizontal or vertical grid lines.
    /// </summary>
    public enum DataGridSelectionMode { None, Single }
    public enum DataGridColumnSortingMode { Manual }
    public enum DataGridColumnWidthMode { Fill }
    public enum DataGridGridLinesVisibility { None }

    /// <summary>
    /// Keeps what is set but lays out and draws nothing, and AutoGenerateColumns adds no columns,
    /// unlike Telerik's grid, which creates a column for each item property when it is true.
    /// </summary>
    public class RadDataGrid : View
    {
        public static readonly BindableProperty ItemsSourceProperty = Bindable.Create<RadDataGrid, IEnumerable>(nameof(ItemsSource));
        public static readonly BindableProperty AutoGenerateColumnsProperty = Bindable.Create<RadDataGrid, bool>(nameof(AutoGenerateColumns), true);
        public static readonly BindableProperty SelectionModeProperty = Bindable.Create<RadDataGrid, DataGridSelectionMode>(nameof(SelectionMode));
        public static readonly BindableProperty MultiColumnSortingModeProperty = Bindable.Create<RadDataGrid, DataGridColumnSortingMode>(nameof(MultiColumnSortingMode));
        public static readonly BindableProperty ColumnWidthModeProperty = Bindable.Create<RadDataGrid, DataGridColumnWidthMode>(nameof(ColumnWidthMode));
        public static readonly BindableProperty GridLinesVisibilityProperty = Bindable.Create<RadDataGrid, DataGridGridLinesVisibility>(nameof(GridLinesVisibility));
        public static readonly BindableProperty RowHeightProperty = Bindable.Create<RadDataGrid, double>(nameof(RowHeight), -1d);
        public static readonly BindableProperty ShowInvalidCellBorderProperty = Bindable.Create<RadDataGrid, bool>(nameof(ShowInvalidCellBorder));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public bool AutoGenerateColumns { get => (bool)GetValue(AutoGenerateColumnsProperty); set => SetValue(AutoGenerateColumnsProperty, value); }
        public DataGridSelectionMode SelectionMode { get => (DataGridSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public DataGridColumnSortingMode MultiColumnSortingMode { get => (DataGridColumnSortingMode)GetValue(MultiColumnSortingModeProperty); set => SetValue(MultiColumnSortingModeProperty, value); }
        public DataGridColumnWidthMode ColumnWidthMode { get => (DataGridColumnWidthMode)GetValue(ColumnWidthModeProperty); set => SetValue(ColumnWidthModeProperty, value); }
        public DataGridGridLinesVisibility GridLinesVisibility { get => (DataGridGridLinesVisibility)GetValue(GridLinesVisibilityProperty); set => SetValue(GridLinesVisibilityProperty, value); }
        public double RowHeight { get => (double)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public bool ShowInvalidCellBorder { get => (bool)GetValue(ShowInvalidCellBorderProperty); set => SetValue(ShowInvalidCellBorderProperty, value); }

        public ObservableCollection<DataGridColumn> Columns { get; } = new ObservableCollection<DataGridColumn>();
    }

    public abstract class DataGridColumn : BindableObject
    {
        public string PropertyName { get; set; }
    }

    /// <summary>A column whose cells show CellContentTemplate.</summary>
    public class DataGridTemplateColumn : DataGridColumn
    {
        public DataTemplate CellContentTemplate { get; set; }
    }
}
