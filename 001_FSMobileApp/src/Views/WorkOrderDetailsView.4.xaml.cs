using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;

namespace FSMobileApp.Views
{
    public partial class WorkOrderDetailsView : Base.WorkOrderBaseView
    {
        private DataTemplate CreateDeleteItemTemplate()
        {
            // The factory runs for each row, so every row gets its own controls.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    BackgroundColor = Color.Red
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The star column takes the leftover width, pushing the auto-sized delete stack to
                // the right edge.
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
                    FontSize = (double)FindResource("MaterialIconSize"),
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(5, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)FindResource("WhiteColor"),
                    FontFamily = (string)FindResource("MaterialIcon")
                };
                // Each line gets a distinct AutomationId, e.g. LineCounter 3 gives
                // "WorkOrderDetailsView_Item_Delete_3".
                deleteIcon.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: "WorkOrderDetailsView_Item_Delete_{0}"));
                Grid.SetColumn(deleteIcon, 0);
                deleteStack.Children.Add(deleteIcon);

                var deleteLabel = new Label
                {
                    Style = (Style)FindResource("DeleteLabelStyle")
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
                // Spanning both columns and being added last puts the transparent button on top of
                // the whole strip, so a tap anywhere triggers the delete.
                Grid.SetColumnSpan(deleteButton, 2);
                // The row's BindingContext is the line item, so the command comes from
                // WorkOrderDetail's BindingContext, which holds the page's DeleteItemCommand.
                deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteItemCommand", source: WorkOrderDetail));
                // "." passes the line item itself as the parameter, so the command knows which
                // line to delete.
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                grid.Children.Add(deleteButton);

                return grid;
            });
        }

        /// <summary>
        /// Page resources win over application resources. A key missing from both makes the
        /// application dictionary indexer throw.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
