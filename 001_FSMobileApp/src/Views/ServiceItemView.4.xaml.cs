using Xamarin.Forms;

namespace FSMobileApp.Views
{
    public partial class ServiceItemView : BaseView
    {
        /// <summary>
        /// Builds one row: three columns in 6:1:3 proportion (agreement, discount, price) in a
        /// fixed 40-unit-high row. On a 300-wide grid after padding, that gives 180, 30 and 90.
        /// </summary>
        private object LoadDataTemplate()
        {
            var grid = new Grid()
            {
                Padding = new Thickness(10),
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                   new ColumnDefinition{ Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("6*") },
                   new ColumnDefinition{ Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1*") },
                   new ColumnDefinition{ Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("3*") },
                },
                RowDefinitions = new RowDefinitionCollection
                {
                   new RowDefinition{ Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("40") }
                }
            };
            // Row colour is bound from the item's BGColor, so every item must expose it or the row
            // keeps the default background.
            grid.SetBinding(VisualElement.BackgroundColorProperty, "BGColor");

            var agreementLabel = new Label()
            {
                VerticalTextAlignment = (Xamarin.Forms.TextAlignment) new Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"),
                HorizontalOptions = LayoutOptions.Start,
                Style = (Style)FindTemplateResource("OtherLocListRowStyle"),
                TextColor = (Color)FindTemplateResource("BlueColor"),
                TextDecorations = (Xamarin.Forms.TextDecorations) new Xamarin.Forms.TextDecorationConverter().ConvertFromInvariantString("Underline")
            };
            // Automation ids embed the item's AutomationIndex, e.g. index 3 gives
            // "ServiceItemView_AgreementID_3", so UI tests can target each row.
            agreementLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ServiceItemView_AgreementID_{0}"));
            agreementLabel.SetBinding(Label.TextProperty, "AgreementID");

            var agreementTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            agreementTap.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ServiceItemView_AgreementHandShakeItemCommand_{0}"));
            // Command is taken from ServiceItemParentView's BindingContext, not the row's, because
            // each row's BindingContext is the item itself; CommandParameter "." then passes that
            // item to the command.
            agreementTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AgreementHandShakeItemCommand", source: ServiceItemParentView));
            agreementTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            agreementLabel.GestureRecognizers.Add(agreementTap);
            grid.Children.Add(agreementLabel);

            var discountLabel = new Label()
            {
                VerticalTextAlignment = (Xamarin.Forms.TextAlignment) new Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"),
                HorizontalTextAlignment = (Xamarin.Forms.TextAlignment) new Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"),
                Style = (Style)FindTemplateResource("OtherLocListRowStyle")
            };
            discountLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ServiceItemView_Discount_{0}"));
            // Discount is shown as given with "%" appended; a value of 15 displays "15%", so it is
            // expected already in percent, not as a fraction.
            discountLabel.SetBinding(Label.TextProperty, new Binding("Discount", stringFormat: "{0}%"));
            Grid.SetColumn(discountLabel, 1);
            grid.Children.Add(discountLabel);

            var sellingPriceLabel = new Label()
            {
                VerticalTextAlignment = (Xamarin.Forms.TextAlignment) new Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"),
                HorizontalTextAlignment = (Xamarin.Forms.TextAlignment) new Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"),
                Style = (Style)FindTemplateResource("OtherLocListRowStyle")
            };
            sellingPriceLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ServiceItemView_SellingPrice_{0}"));
            // "C" formats with the current culture's currency symbol and decimals.
            sellingPriceLabel.SetBinding(Label.TextProperty, new Binding("SellingPrice", stringFormat: "{0:C}"));
            Grid.SetColumn(sellingPriceLabel, 2);
            grid.Children.Add(sellingPriceLabel);

            return grid;
        }

        private object FindTemplateResource(string key)
        {
            // Local Resources are checked first so the view can override a key; otherwise the
            // lookup falls to application resources, whose indexer throws KeyNotFoundException
            // when the key is missing there too.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
