/*
 * A row template that shows one work order history entry and offers its actions as a radio list.
 * The host page binds two commands, one for opening a pop-up and one for the chosen action; both
 * default to null and bind two-way. The constructor loads the XAML and seeds the list. Layout
 * keeps the inner grid as wide as the cell.
 */
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WorkOrderHistoryCell : ContentView
	{
		public static readonly BindableProperty OpenPopUpCommandProperty = 
			BindableProperty.Create(nameof(OpenPopUpCommand), typeof(ICommand), typeof(WorkOrderHistoryCell), null, BindingMode.TwoWay);
		public ICommand OpenPopUpCommand
		{
			get { return (ICommand)GetValue(OpenPopUpCommandProperty); }
			set { SetValue(OpenPopUpCommandProperty, value); }
		}
		public static readonly BindableProperty SelectedActionCommandProperty = 
			BindableProperty.Create(nameof(SelectedActionCommand), typeof(ICommand), typeof(WorkOrderHistoryCell), null, BindingMode.TwoWay);
		public ICommand SelectedActionCommand
		{
			get { return (ICommand)GetValue(SelectedActionCommandProperty); }
			set { SetValue(SelectedActionCommandProperty, value); }
		}

		/// <summary>
		/// Replacing the list raises a property change, but adding items relies on the collection's
		/// own change notification.
		/// </summary>
		private ObservableCollection<RadioStaticList> rowActionsRadioList = new ObservableCollection<RadioStaticList>();
        public ObservableCollection<RadioStaticList> RowActionsRadioList
        {
            get { return rowActionsRadioList; }
            set 
			{
				rowActionsRadioList = value;
				OnPropertyChanged(nameof(RowActionsRadioList));
			}
        }
        public WorkOrderHistoryCell()
		{
			InitializeComponent();

			
			// Seeds the view-PDF option, unselected, with automation index 0.
			RowActionsRadioList.Add(new RadioStaticList()
			{
				Title = AppResources.ViewPDFTitle, IsSelected = false, Icon = MaterialIcon.Visibility, AutomationIndex = 0
			});
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			// Runs on every size pass, so a width of 360 sets the grid's WidthRequest to 360.
			GridInnerLayout.WidthRequest = width;
		}
	}
}
