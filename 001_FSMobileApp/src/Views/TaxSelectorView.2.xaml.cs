using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FSMobileApp.Cells;
using FSMobileApp.Models;
using FSMobileApp.ViewModels;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaxSelectorView : BaseView
    {
        private DataTemplate CreateTaxCodeItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10d, 0d),
                    RowSpacing = 0d,
                    ColumnSpacing = 25d
                };
                AutomationProperties.SetIsInAccessibleTree(grid, true);

                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star widths 4:2:2 give the name half the width left after spacing.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4d, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2d, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2d, GridUnitType.Star) });

                grid.Children.Add(CreateTaxCodeLabel("TaxSelectorView_TaxCodes_Name_{0}", "Name", null, 0));
                // The percent sign is appended literally, so Rate must already be a percentage:
                // 7.5 shows "7.5%", while 0.075 would show "0.075%".
                grid.Children.Add(CreateTaxCodeLabel("TaxSelectorView_TaxCodes_Rate_{0}", "Rate", "{0}%", 1));
                grid.Children.Add(CreateTaxCodeLabel("TaxSelectorView_TaxCodes_Amount_{0}", "Amount", "{0:C}", 2));

                return grid;
            });
        }

        private Label CreateTaxCodeLabel(string automationIdFormat, string textPath, string textFormat, int column)
        {
            var label = new Label
            {
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = GetGrayColor()
            };
            // AutomationId takes the row's AutomationIndex through the format, so index 3 gives
            // "TaxSelectorView_TaxCodes_Rate_3" for UI tests.
            label.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: automationIdFormat));
            label.SetBinding(Label.TextProperty, new Binding(textPath, stringFormat: textFormat));
            Grid.SetRow(label, 0);
            Grid.SetColumn(label, column);
            return label;
        }

        private Color GetGrayColor()
        {
            object value;
            // Page resources win over application resources, with Color.Default as the fallback.
            // The color is read once per row, so later resource changes don't recolor rows already
            // built.
            if (Resources != null && Resources.TryGetValue("GrayColor", out value) && value is Color)
            {
                return (Color)value;
            }

            if (Application.Current?.Resources != null
                && Application.Current.Resources.TryGetValue("GrayColor", out value)
                && value is Color)
            {
                return (Color)value;
            }

            return Color.Default;
        }
    }
}
