using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views.Templates.Cells;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;

namespace FSMobileApp.Views
{
    public partial class EstimateMaterialsView : ContentView
    {
        private DataTemplate CreateDeleteItemSwipeTemplate()
        {
            // The factory runs once per swiped row, so every row gets its own grid and controls.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 0d,
                    RowSpacing = 0d,
                    BackgroundColor = Color.Red
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The star column takes the leftover width, pushing the icon and label to the
                // right edge.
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
                // Each row gets a distinct automation id from its LineCounter, e.g. 3 gives
                // "MaterialsRequiredView_Item_Delete_3".
                deleteIcon.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: "MaterialsRequiredView_Item_Delete_{0}"));
                Grid.SetColumn(deleteIcon, 0);
                deleteStack.Children.Add(deleteIcon);

                var deleteLabel = new Label
                {
                    Style = (Style)FindStaticResource("DeleteLabelStyle")
                };
                deleteLabel.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: "MaterialsRequiredView_Item_DeleteLabel_{0}"));
                deleteStack.Children.Add(deleteLabel);

                grid.Children.Add(deleteStack);

                var deleteButton = new Button
                {
                    BackgroundColor = Color.Transparent,
                    Text = ""
                };
                deleteButton.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: "MaterialsRequiredView_Item_DeleteMaterialItemCommand_{0}"));
                // Spans both columns and is added last, so the transparent button sits over the
                // whole strip and catches any tap on it.
                Grid.SetColumnSpan(deleteButton, 2);
                // Binds through this view rather than the row, because inside the template the
                // binding context is the material item; the command lives on the view's model, so
                // "source: this" reaches it.
                deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteMaterialItemCommand", source: this));
                // "." passes the swiped row's own item, so the command knows which material to
                // remove.
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                grid.Children.Add(deleteButton);

                return grid;
            });
        }

        /// <summary>
        /// Looks in this view's resources first and falls back to the application's; a key missing
        /// from both throws.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }
    }
}
