using FSMobileApp.Extension;
using FSMobileApp.ViewModels.EstimateOptionsSubViewModels;
using FSMobileApp.Views.Templates.Cells;
using System;
using System.ComponentModel;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    /// <summary>
    /// Este contenido muestra la vista de los materiales relacionados a un estima
    /// </summary>
    [XamlFilePath("Views/EstimateOptionsSubViews/EstimateMaterialsView.xaml")]
    public partial class EstimateMaterialsView : ContentView
    {
		#region [ Private Properties ]
		private EstimateMaterialsViewModel viewModel;
		#endregion

		public EstimateMaterialsView(EstimateOptionsViewModel parentViewModel) : base()
		{
            try
            {
                // Loading and collapsing hang on IsVisible changes, so the handler is attached
                // before anything else is built.
                PropertyChanged += OnPropertyChanged;
				viewModel = new EstimateMaterialsViewModel(parentViewModel);
				var listView = new RadListView();
				#region Setting template
				var materialsListTemplate = new DataTemplate(() =>
				{
					var materialCell = new MaterialRequiredCell();
					// Zero widths and a hidden issued quantity drop the issue, swap and issued
					// columns, which this list does not use.
					materialCell.SetValue(MaterialRequiredCell.GridColumnWidthIssueProperty, 0);
					materialCell.SetValue(MaterialRequiredCell.IssuedQtyVisibleProperty, false);
					materialCell.SetValue(MaterialRequiredCell.GridColumnWidthForSwapArrowProperty, 0);
					materialCell.SetValue(MaterialRequiredCell.GridColumnWidthForIssuedQtyProperty, 0);
					AutomationProperties.SetIsInAccessibleTree(materialCell, true);
					// Source is this view because the cell's own BindingContext is the row item,
					// so the commands resolve on the view model instead.
					materialCell.SetBinding(MaterialRequiredCell.DescriptionExpandCommandProperty,
						new Binding("BindingContext.OnMaterialDescriptionToggleCommand", source: this));
					materialCell.SetBinding(MaterialRequiredCell.ItemTapCommandProperty,
						new Binding("BindingContext.MaterialItemDetailCommand", source: this));
					return new ListViewTemplateCell { View = materialCell };
				});
            #endregion

				listView.ItemTemplate = materialsListTemplate;
				Content = listView;
				BindingContext = viewModel;
				// Resolves against the view model set just above.
				SetBinding(IsBusyProperty, "IsBusy");
				BindingContext = viewModel;
			}
			catch (Exception ex)
			{
				// Any failure here is reported as a crash and leaves the view partly built.
				Rosie.Core.Rosie.HandleException(ex, Rosie.Core.ExceptionTypeEnum.Crash);
			}

		}

		#region Events
		/// <summary>
		/// Handles the property change and overriden the IsVisible, if is visible will load the data, othewise will be gray.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="args">Arguments.</param>
		void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == "IsVisible" && IsVisible)
			{
				LoadData();
			}
            else if (args.PropertyName == "IsVisible" && !IsVisible)
            {
                if (viewModel != null && viewModel.SelectedMaterial != null)
                    viewModel.SelectedMaterial.IsDescriptionExpanded = false;
                
            }
		}
		#endregion
		#region ContentView Overriden Methods
		/// <summary>
		/// Loads the data which is the mobile materials of the employee.
		/// </summary>
		public void LoadData ()
		{
            // Skips the load while one is still running, so repeated visibility changes don't
            // start overlapping loads.
            if (viewModel != null && viewModel.LoadCommand != null && !viewModel.LoadCommand.IsExecuting)
				viewModel.LoadCommand.Execute(null);
		}
		#endregion
    }
}
