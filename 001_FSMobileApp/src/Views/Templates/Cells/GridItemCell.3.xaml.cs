using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates.Cells
{
    public partial class GridItemCell : ContentView
    {
        /// <summary>
        /// Bindable property for passing a command object to open an item's details. It binds one
        /// way by default, so the cell never writes it back, and it stays null until bound.
        /// </summary>
        public static readonly BindableProperty DetailCommandProperty = BindableProperty.Create(nameof(DetailCommand), typeof(ICommand), typeof(GridItemCell), null, BindingMode.OneWay);

        /// <summary>
        /// Bindable property for passing a command object to change the quantity text
        /// </summary>
        public static readonly BindableProperty TextChangedCommandProperty = BindableProperty.Create(nameof(TextChangedCommand), typeof(ICommand), typeof(GridItemCell), null, BindingMode.TwoWay);

        /// <summary>
        /// Bindable property for passing a command object to focus the quantity text button
        /// </summary>
        public static readonly BindableProperty TextFocusedCommandProperty = BindableProperty.Create(nameof(TextFocusedCommand), typeof(ICommand), typeof(GridItemCell), null, BindingMode.TwoWay);
    }
}
