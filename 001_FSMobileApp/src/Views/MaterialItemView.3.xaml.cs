using FSMobileApp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    public partial class MaterialItemView : BaseView
    {
        private DataTemplate CreateMaterialItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { Padding = new Thickness(10d) };
                grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BGColor"));
                // Star widths 6:1:3 split the row as 60%, 10% and 30% of the width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

                var agreementLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = (Style)GetStaticResource("OtherLocListRowStyle"),
                    TextColor = (Color)GetStaticResource("BlueColor"),
                    TextDecorations = TextDecorations.Underline
                };
                // AutomationIndex gives each row its own test ID; with a shared or missing index,
                // tests can't tell rows apart.
                agreementLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "MaterialItemView_AgreementID_{0}"));
                agreementLabel.SetBinding(Label.TextProperty, new Binding("AgreementID"));

                var agreementTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                agreementTap.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "MaterialItemView_AgreementHandShakeItemCommand_{0}"));
                // The command lives on the parent view's BindingContext, not on the row item, so
                // the source is the element named MaterialItemParentView; this lookup runs when
                // each row is built, and a null result leaves the binding on the row's own
                // context.
                agreementTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AgreementHandShakeItemCommand", source: this.FindByName<Element>("MaterialItemParentView")));
                // "." passes the whole row item as the command parameter, so the handler knows
                // which agreement was tapped.
                agreementTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                agreementLabel.GestureRecognizers.Add(agreementTap);
                grid.Children.Add(agreementLabel);

                var discountLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = (Style)GetStaticResource("OtherLocListRowStyle")
                };
                discountLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "MaterialItemView_DiscountVal_{0}"));
                // The value is shown as stored, with "%" appended; no scaling, so 0.15 displays as
                // "0.15%".
                discountLabel.SetBinding(Label.TextProperty, new Binding("Discount", stringFormat: "{0}%"));
                Grid.SetColumn(discountLabel, 1);
                grid.Children.Add(discountLabel);

                var sellingPriceLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = (Style)GetStaticResource("OtherLocListRowStyle")
                };
                sellingPriceLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "MaterialItemView_SellingPriceValue_{0}"));
                // "{0:C}" formats using the device's current culture, so the currency symbol and
                // separators vary by locale.
                sellingPriceLabel.SetBinding(Label.TextProperty, new Binding("SellingPrice", stringFormat: "{0:C}"));
                Grid.SetColumn(sellingPriceLabel, 2);
                grid.Children.Add(sellingPriceLabel);

                return grid;
            });
        }

        /// <summary>
        /// Looks in this view's own Resources first, then falls back to the application dictionary;
        /// that indexer throws if the key is in neither.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }    
}
