using Xamarin.Forms;

namespace FSMobileApp.Views
{
    public partial class LabourItemView : BaseView
    {
        private sealed partial class dc
        {
            internal object LoadDataTemplate()
            {
                Grid displayGrid = new Grid { Padding = new Thickness(10.0) };
                displayGrid.SetBinding(VisualElement.BackgroundColorProperty, "BGColor");
                // Star widths split the row 6:1:3, so with 300 units free the columns get 180, 30
                // and 90.
                displayGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                displayGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                displayGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                displayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

                Label agreementIdLabel = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Start };
                // The row's AutomationIndex keeps ids unique per row, for example
                // LabourItemView_AgreementID_3.
                agreementIdLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "LabourItemView_AgreementID_{0}"));
                agreementIdLabel.SetBinding(Label.TextProperty, "AgreementID");
                agreementIdLabel.Style = (Style)FindResource("OtherLocListRowStyle");
                agreementIdLabel.TextColor = (Color)FindResource("BlueColor");
                agreementIdLabel.TextDecorations = TextDecorations.Underline;

                TapGestureRecognizer tgr = new TapGestureRecognizer();
                tgr.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "LabourItemView_AgreementHandShakeItemCommand_{0}"));
                // The command lives on the parent view's binding context, not the row's, so the
                // binding sources from the element named LabourItemParentView; if FindParentView
                // returns null the source is null and the tap does nothing.
                tgr.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AgreementHandShakeItemCommand", source: FindParentView()));
                // Passes the row's own binding context as the parameter, so the command receives
                // the tapped item.
                tgr.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                tgr.NumberOfTapsRequired = 1;
                agreementIdLabel.GestureRecognizers.Add(tgr);
                displayGrid.Children.Add(agreementIdLabel);

                Label discountLabel = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                discountLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "LabourItemView_Discount_{0}"));
                discountLabel.SetBinding(Label.TextProperty, new Binding("Discount", stringFormat: "{0}%"));
                Grid.SetColumn(discountLabel, 1);
                discountLabel.Style = (Style)FindResource("OtherLocListRowStyle");
                displayGrid.Children.Add(discountLabel);

                Label sellingPriceLabel = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                sellingPriceLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "LabourItemView_SellingPrice_{0}"));
                // The "C" format uses the current culture's currency, so 12.5 shows as $12.50
                // under en-US.
                sellingPriceLabel.SetBinding(Label.TextProperty, new Binding("SellingPrice", stringFormat: "{0:C}"));
                Grid.SetColumn(sellingPriceLabel, 2);
                sellingPriceLabel.Style = (Style)FindResource("OtherLocListRowStyle");
                displayGrid.Children.Add(sellingPriceLabel);

                return displayGrid;
            }

            private object FindParentView()
            {
                foreach (object parent in parentValues)
                {
                    if (parent is LabourItemView view)
                        return view.FindByName<object>("LabourItemParentView");
                }
                return null;
            }

            private object FindResource(string key)
            {
                // Ancestors are searched in the order parentValues holds them, and the first
                // dictionary containing the key wins.
                foreach (object parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                        return value;
                }
                // Falls back to application resources; the indexer throws KeyNotFoundException
                // when no ancestor and no application dictionary holds the key, so every key used
                // here must exist somewhere.
                return Application.Current.Resources[key];
            }
        }
    }
}
