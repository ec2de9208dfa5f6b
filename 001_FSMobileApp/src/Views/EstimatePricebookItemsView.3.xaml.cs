using FSMobileApp.Controls.Templates;
using FSMobileApp.Models;
using FSMobileApp.Utils;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views.Base;
using FSMobileApp.Views.Popups;
using FSMobileApp.Views.Templates;
using FSMobileApp.Views.Templates.Cells;
using Telerik.XamarinForms.DataControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlFilePath("Views/EstimateOptionsSubViews/EstimatePricebookItemsView.xaml")]
    public partial class EstimatePricebookItemsView
    {
        private DataTemplate CreateDeleteItemTemplate()
        {
            // The factory builds a fresh view for each row.
            return new DataTemplate(CreateDeleteItemContent);
        }

        private View CreateDeleteItemContent()
        {
            var grid = new Grid
            {
                ColumnSpacing = 0d,
                RowSpacing = 0d,
                BackgroundColor = Color.Red
            };
            // The empty star column pushes the auto-sized delete stack to the right edge.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var deleteStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Red
            };
            Grid.SetColumn(deleteStack, 1);

            var deleteIcon = new Label
            {
                BackgroundColor = Color.Red,
                Text = MaterialIcon.Delete,
                FontSize = (double)FindStaticResource("MaterialIconSize"),
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(5d, 0d),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)FindStaticResource("WhiteColor"),
                FontFamily = (string)FindStaticResource("MaterialIcon")
            };
            // With LineCounter 3 this gives "WorkOrderDetailsView_Item_Delete_3", so each row's
            // elements get distinct identifiers.
            deleteIcon.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: "WorkOrderDetailsView_Item_Delete_{0}"));
            Grid.SetColumn(deleteIcon, 0);
            deleteStack.Children.Add(deleteIcon);

            var deleteLabel = new Label
            {
                Style = (Style)FindStaticResource("DeleteLabelStyle")
            };
            deleteLabel.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: "WorkOrderDetailsView_Item_DeleteLabel_{0}"));
            deleteStack.Children.Add(deleteLabel);

            grid.Children.Add(deleteStack);

            var deleteButton = new Button
            {
                BackgroundColor = Color.Transparent,
                Text = "",
                Visual = VisualMarker.Default
            };
            deleteButton.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: "WorkOrderDetailsView_Item_DeleteItemCommand_{0}"));
            Grid.SetColumnSpan(deleteButton, 2);
            // The row's BindingContext is the item, so the command is resolved through the named
            // view's BindingContext instead, and the "." parameter passes the item itself to
            // DeleteItemCommand.
            deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteItemCommand", source: this.FindByName<Element>("EstimatePricebookItemsViewRef")));
            deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

            // Added after the stack so the transparent button sits above it and receives taps
            // anywhere across both columns.
            grid.Children.Add(deleteButton);
            return grid;
        }

        /// <summary>
        /// Looks in this view's Resources first, then falls back to the application's, where a
        /// missing key makes the indexer throw.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
