/*
 * Reusable grid category view that exposes a bindable ICommand, so a parent can bind a command to
 * the cell through GridTapCommand.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace FSMobileApp.Views.Templates.Cells
{
	public partial class GridCategoryCell : ContentView
	{
		/// <summary>
		/// No default value is passed, so the command stays null until bound or set.
		/// </summary>
		public static readonly BindableProperty GridTapCommandProperty = BindableProperty.Create(nameof(GridTapCommand), typeof(ICommand), typeof(GridCategoryCell));
		public ICommand GridTapCommand
		{
			get => (ICommand)GetValue(GridTapCommandProperty);
			set => SetValue(GridTapCommandProperty, value);
		}

		public GridCategoryCell()
		{
			InitializeComponent();
		}
	}
}
