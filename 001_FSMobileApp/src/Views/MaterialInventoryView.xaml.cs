/*
 * Loads the view's XAML layout, stores its named elements in fields, and builds a data template
 * for rows in a list of other locations. Each row is a Grid with name, quantity and unit labels,
 * bound to properties of the row's item. The quantity and unit labels switch to "NA" through a
 * data trigger. Row labels get their style from FindRowStyle, which walks up the visual tree and
 * then falls back to application resources.
 */
using Xamarin.Forms;

namespace FSMobileApp.Views
{
    public partial class MaterialInventoryView : global::Xamarin.Forms.ContentView
    {
        /// <summary>
        /// Resource key that FindRowStyle looks up, first in element resources and then in
        /// application resources.
        /// </summary>
        private const string OtherLocListRowStyleKey = "OtherLocListRowStyle";

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ContentView MaterialInventory;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Grid inventoryDetails;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Grid otherLocationsData;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(MaterialInventoryView));
            MaterialInventory = this.FindByName<global::Xamarin.Forms.ContentView>("MaterialInventory");
            inventoryDetails = this.FindByName<global::Xamarin.Forms.Grid>("inventoryDetails");
            otherLocationsData = this.FindByName<global::Xamarin.Forms.Grid>("otherLocationsData");
        }

        private DataTemplate CreateOtherLocationRowTemplate()
        {
            // The factory runs once per row it creates, so each row gets its own Grid, labels and
            // triggers.
            return new DataTemplate(() =>
            {
                var grid = new Grid { Padding = new Thickness(10d) };
                grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BGColor"));
                // Star widths split the row 6:1:3; for example, 200 units of width inside the
                // padding gives columns of 120, 20 and 60.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

                var nameLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
                // AutomationIndex is formatted into the id; an index of 3 gives
                // "MaterialInventoryView_LS_Name_3".
                nameLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "MaterialInventoryView_LS_Name_{0}"));
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                // The style is looked up again for each label, starting from this view at the time
                // the row is built.
                nameLabel.Style = FindRowStyle();
                grid.Children.Add(nameLabel);

                var quantityLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                quantityLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "MaterialInventoryView_LS_QOH_{0}"));
                // F0 shows the quantity with no decimal places; for example, 12.6 is shown as
                // "13".
                quantityLabel.SetBinding(Label.TextProperty, new Binding("QOH", stringFormat: "{0:F0}"));
                Grid.SetColumn(quantityLabel, 1);
                quantityLabel.Style = FindRowStyle();
                // A new trigger instance is made for each label rather than sharing one.
                quantityLabel.Triggers.Add(CreateDefaultLocationTrigger());
                grid.Children.Add(quantityLabel);

                var unitLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                unitLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "MaterialInventoryView_LS_UOM_{0}"));
                unitLabel.SetBinding(Label.TextProperty, new Binding("UOM.Code"));
                Grid.SetColumn(unitLabel, 2);
                unitLabel.Style = FindRowStyle();
                unitLabel.Triggers.Add(CreateDefaultLocationTrigger());
                grid.Children.Add(unitLabel);

                return grid;
            });
        }

        private static DataTrigger CreateDefaultLocationTrigger()
        {
            // While IsInvExistAtDefaultLoc matches "True", the setter replaces the bound text with
            // "NA"; the bound text comes back when it stops matching.
            var trigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsInvExistAtDefaultLoc"),
                Value = "True"
            };
            trigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "NA" });
            return trigger;
        }

        /// <summary>
        /// The nearest ancestor that holds the key wins, even if its value is not a Style, in which
        /// case the result is null.
        /// </summary>
        private Style FindRowStyle()
        {
            object value;
            Element element = this;
            while (element != null)
            {
                var visualElement = element as VisualElement;
                if (visualElement != null && visualElement.Resources != null
                    && visualElement.Resources.TryGetValue(OtherLocListRowStyleKey, out value))
                {
                    return value as Style;
                }
                // The walk ends after the root, whose Parent is null.
                element = element.Parent;
            }

            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(OtherLocListRowStyleKey, out value))
            {
                return value as Style;
            }

            // A null style leaves the labels with their default look.
            return null;
        }
    }
}
