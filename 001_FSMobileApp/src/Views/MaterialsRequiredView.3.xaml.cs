using FSMobileApp.Models;
using FSMobileApp.Services;
using FSMobileApp.Utils;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialsRequiredView : WorkOrderBaseView
    {
        private WorkOrderBaseView_ViewModel viewModel;

        public MaterialsRequiredView()
        {
            InitializeComponent();

            AllowHotLoad = false;
        }

        private DataTemplate CreateDeleteMaterialItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemGrid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    BackgroundColor = Color.Red
                };
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var deletePanel = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.Red
                };
                // The panel sits in the Auto column, so it takes only the width its icon and label
                // need, and the Star column fills the rest of the row.
                Grid.SetColumn(deletePanel, 1);

                var deleteIcon = new Label
                {
                    BackgroundColor = Color.Red,
                    Text = MaterialIcon.Delete,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(5, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Each automation id carries the row's LineCounter, so UI tests can tell rows
                // apart, e.g. LineCounter 3 gives "MaterialsRequiredView_Item_Delete_3".
                deleteIcon.SetBinding(Element.AutomationIdProperty,
                    new Binding("LineCounter", stringFormat: "MaterialsRequiredView_Item_Delete_{0}"));
                Grid.SetColumn(deleteIcon, 0);
                // Dynamic resources follow later changes to these resource keys; a missing key
                // leaves the property at its default.
                deleteIcon.SetDynamicResource(Label.FontSizeProperty, "MaterialIconSize");
                deleteIcon.SetDynamicResource(Label.TextColorProperty, "WhiteColor");
                deleteIcon.SetDynamicResource(Label.FontFamilyProperty, "MaterialIcon");
                deletePanel.Children.Add(deleteIcon);

                var deleteLabel = new Label();
                deleteLabel.SetBinding(Element.AutomationIdProperty,
                    new Binding("LineCounter", stringFormat: "MaterialsRequiredView_Item_DeleteLabel_{0}"));
                deleteLabel.SetDynamicResource(VisualElement.StyleProperty, "DeleteLabelStyle");
                deletePanel.Children.Add(deleteLabel);

                itemGrid.Children.Add(deletePanel);

                var deleteButton = new Button
                {
                    BackgroundColor = Color.Transparent,
                    Text = ""
                };
                deleteButton.SetBinding(Element.AutomationIdProperty,
                    new Binding("LineCounter", stringFormat: "MaterialsRequiredView_Item_DeleteMaterialItemCommand_{0}"));
                // Spanning both columns puts the transparent button over the whole row, so a tap
                // anywhere on it runs the delete command.
                Grid.SetColumnSpan(deleteButton, 2);
                deleteButton.SetBinding(Button.CommandProperty,
                    new Binding("BindingContext.DeleteMaterialItemCommand", source: FindByName("MaterialsRequired")));
                // "." passes the row's own material item, so the command knows which item to
                // delete.
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                itemGrid.Children.Add(deleteButton);

                return itemGrid;
            });
        }
    }
}
