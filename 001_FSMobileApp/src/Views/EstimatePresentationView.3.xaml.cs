using FSMobileApp.Extension;
using FSMobileApp.Models;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EstimatePresentationView : WorkOrderBaseView
    {
        private DataTemplate CreateMaterialHeaderTemplate()
        {
            // The factory runs once for each header the list creates. Every header gets its own
            // grid, and its bindings resolve against that header's BindingContext.
            return new DataTemplate(() =>
            {
                // This grid has nine columns. Column 0 (15 units) and column 8 (40 units) get no
                // header, so they leave room that lines up with the item rows. Ten-unit spacing
                // between nine columns uses 80 units.
                var grid = new Grid
                {
                    ColumnSpacing = 10,
                    Padding = new Thickness(0, 5, 10, 5)
                };

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
                // The star columns split the width left after the fixed and bound columns in a
                // 5:2:1:1:1 ratio. For example, 300 spare units give 150, 60, 30, 30 and 30.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var swapArrowColumn = new ColumnDefinition();
                // No converter is used here, so GridColumnWidthForSwapArrow must already supply a
                // GridLength; any other type will not apply as a width.
                swapArrowColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("GridColumnWidthForSwapArrow"));
                grid.ColumnDefinitions.Add(swapArrowColumn);

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var issuedQtyColumn = new ColumnDefinition();
                // Unlike the swap-arrow column, this width goes through gridLengthConverter, so
                // GridColumnWidthForIssuedQty can be a value other than a GridLength.
                issuedQtyColumn.SetBinding(ColumnDefinition.WidthProperty,
                    new Binding("GridColumnWidthForIssuedQty", converter: (IValueConverter)GetHeaderResource("gridLengthConverter")));
                grid.ColumnDefinitions.Add(issuedQtyColumn);

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

                var materialLabel = new Label
                {
                    Style = (Style)GetHeaderResource("HeadingLabelStyle"),
                    HorizontalTextAlignment = TextAlignment.Start,
                    Text = TranslateHeader("MaterialInformation")
                };
                // Each label's column index must match the order in which the definitions were
                // added above. Inserting a column means renumbering every later SetColumn call.
                Grid.SetColumn(materialLabel, 1);
                grid.Children.Add(materialLabel);

                var stockingLocationLabel = new Label
                {
                    Text = TranslateHeader("StockingLocation"),
                    Style = (Style)GetHeaderResource("HeadingLabelStyle"),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(stockingLocationLabel, 2);
                grid.Children.Add(stockingLocationLabel);

                var requiredLabel = new Label
                {
                    Text = TranslateHeader("Required"),
                    Style = (Style)GetHeaderResource("HeadingLabelStyle"),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(requiredLabel, 3);
                grid.Children.Add(requiredLabel);

                var swapArrowLabel = new Label
                {
                    Text = MaterialIcon.ArrowForward,
                    FontSize = (double)GetHeaderResource("ExtraBigSize"),
                    FontFamily = (string)GetHeaderResource("MaterialIcon"),
                    TextColor = (Color)GetHeaderResource("BlueColor"),
                    HeightRequest = 40,
                    WidthRequest = 40,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(swapArrowLabel, 4);
                // Hiding the arrow leaves column 4 in place, so its bound width decides whether
                // the space stays reserved.
                swapArrowLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HideSwapArrowVisible"));
                var swapTap = new TapGestureRecognizer();
                swapTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SwapAllIssuedQtyInIssueCommand"));
                swapArrowLabel.GestureRecognizers.Add(swapTap);
                grid.Children.Add(swapArrowLabel);

                var issuedLabel = new Label
                {
                    Text = TranslateHeader("Issued"),
                    Style = (Style)GetHeaderResource("HeadingLabelStyle"),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(issuedLabel, 5);
                grid.Children.Add(issuedLabel);

                var issuedTitleLabel = new Label
                {
                    Text = TranslateHeader("IssuedTitle"),
                    Style = (Style)GetHeaderResource("HeadingLabelStyle"),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                issuedTitleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IssuedQtyVisible"));
                Grid.SetColumn(issuedTitleLabel, 6);
                grid.Children.Add(issuedTitleLabel);

                var uomLabel = new Label
                {
                    Text = TranslateHeader("UOM"),
                    Style = (Style)GetHeaderResource("HeadingLabelStyle"),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(uomLabel, 7);
                grid.Children.Add(uomLabel);

                return grid;
            });
        }

        /// <summary>
        /// Page-level resources take precedence, so a page can override an application-wide style
        /// or colour. If the key is missing from both, the application dictionary indexer throws.
        /// The casts at the call sites also throw if a resource has a different type.
        /// </summary>
        private object GetHeaderResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        private static string TranslateHeader(string key)
        {
            // ProvideValue is called directly with no service provider because only Text is needed
            // to produce the translated string.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
