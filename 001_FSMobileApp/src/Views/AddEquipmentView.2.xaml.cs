using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views.Templates;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;

namespace FSMobileApp.Views
{
    public partial class AddEquipmentView : WorkOrderBaseView
    {
        /// <summary>
        /// Builds the warranty category row in code. The root grid turns blue when IsSelected is
        /// true, and both labels switch to white text so they stay readable on it.
        /// </summary>
        object LoadDataTemplate()
        {
            var rootGrid = new Grid
            {
                BackgroundColor = (Color)FindTemplateResource("WhiteColor"),
                Padding = new Thickness(0),
                RowSpacing = 0
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // The second row is exactly 1 unit high and holds the separator. The content fills the
            // first, star-sized row, so the divider stays a thin line at the bottom of each cell.
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            // The trigger's Value is the string "True", not a bool. Xamarin.Forms converts it to
            // the bound property's type before comparing, so it matches when IsSelected is true.
            var rowSelectedTrigger = new DataTrigger(typeof(Grid))
            {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            rowSelectedTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = FindTemplateResource("BlueButtonColor")
            });
            rootGrid.Triggers.Add(rowSelectedTrigger);

            var contentGrid = new Grid
            {
                RowSpacing = 2,
                Padding = new Thickness(5, 10),
                VerticalOptions = LayoutOptions.Center
            };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var nameLabel = new Label
            {
                MaxLines = 2,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = (double)FindTemplateResource("MediumSize"),
                TextColor = (Color)FindTemplateResource("DarkestGrayColor"),
                VerticalTextAlignment = TextAlignment.Center
            };
            // The AutomationIndex binding gives each row's labels distinct ids, such as
            // WarrantyCategories_Name_3 for index 3. UI tests can then target a specific row.
            nameLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "WarrantyCategories_Name_{0}"));
            Grid.SetRow(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

            var nameSelectedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            nameSelectedTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = FindTemplateResource("WhiteColor")
            });
            nameLabel.Triggers.Add(nameSelectedTrigger);
            contentGrid.Children.Add(nameLabel);

            var locationTypeLabel = new Label
            {
                FontSize = (double)FindTemplateResource("MidMediumSize"),
                TextColor = (Color)FindTemplateResource("DarkGrayColor"),
                VerticalTextAlignment = TextAlignment.Center
            };
            locationTypeLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "WarrantyCategories_LocationType_{0}"));
            Grid.SetRow(locationTypeLabel, 1);
            locationTypeLabel.SetBinding(Label.TextProperty, new Binding("LocationType"));

            var locationTypeSelectedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            locationTypeSelectedTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = FindTemplateResource("WhiteColor")
            });
            locationTypeLabel.Triggers.Add(locationTypeSelectedTrigger);
            contentGrid.Children.Add(locationTypeLabel);

            rootGrid.Children.Add(contentGrid);

            var separator = new BoxView
            {
                BackgroundColor = (Color)FindTemplateResource("LightGrayColor")
            };
            // The separator is added after contentGrid and goes in row 1, so it never overlaps the
            // text in row 0.
            Grid.SetRow(separator, 1);
            rootGrid.Children.Add(separator);

            var cell = new ViewCell();
            // The cell is kept in the accessibility tree so screen readers and automation can
            // reach each row.
            AutomationProperties.SetIsInAccessibleTree(cell, true);
            cell.View = rootGrid;
            return cell;
        }

        object FindTemplateResource(string key)
        {
            // Resources set on this view take precedence over application-wide ones with the same
            // key. If the key is in neither, the indexer on Application.Current.Resources throws
            // KeyNotFoundException instead of returning null.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
