using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    public partial class MaterialRequiredInventoryView : ContentView
    {
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private ContentView MaterialRequiredItemInventory;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Grid inventoryDetails;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Grid otherLocationsData;

        public MaterialRequiredInventoryView()
        {
            InitializeComponent();
        }

        void __InitComponentRuntime()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(MaterialRequiredInventoryView));
            MaterialRequiredItemInventory = this.FindByName<ContentView>("MaterialRequiredItemInventory");
            inventoryDetails = this.FindByName<Grid>("inventoryDetails");
            otherLocationsData = this.FindByName<Grid>("otherLocationsData");
        }

        private View CreateOtherLocationRow()
        {
            var row = new Grid { Padding = new Thickness(10d) };
            row.SetBinding(VisualElement.BackgroundColorProperty, "BGColor");
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            row.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            var nameLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
            nameLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "MaterialRequiredInventoryView_LS_Name_{0}"));
            nameLabel.SetBinding(Label.TextProperty, "Name");
            nameLabel.Style = FindStyle("OtherLocListRowStyle");
            row.Children.Add(nameLabel);

            var quantityLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            quantityLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "MaterialRequiredInventoryView_LS_QOH_{0}"));
            quantityLabel.SetBinding(Label.TextProperty, new Binding("QOH", stringFormat: "{0:F0}"));
            Grid.SetColumn(quantityLabel, 1);
            quantityLabel.Style = FindStyle("OtherLocListRowStyle");
            row.Children.Add(quantityLabel);

            var unitLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            unitLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "MaterialRequiredInventoryView_LS_UOMH_{0}"));
            unitLabel.SetBinding(Label.TextProperty, "UOM.Code");
            Grid.SetColumn(unitLabel, 2);
            unitLabel.Style = FindStyle("OtherLocListRowStyle");
            row.Children.Add(unitLabel);

            return row;
        }

        private Style FindStyle(string key)
        {
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out var value))
                    return value as Style;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue as Style;
            return null;
        }
    }
}
