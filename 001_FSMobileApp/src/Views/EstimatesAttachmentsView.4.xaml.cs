using System;
using System.Collections.Generic;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;

namespace FSMobileApp.Views
{
    public partial class EstimatesAttachmentsView : ContentView
    {
        private sealed partial class ca
        {
            internal object[] parentValues;
            internal EstimatesAttachmentsView root;

            // Builds the attachments grid shown for each item of the outer template.
            internal object LoadDataTemplate()
            {
                var container = new ContentView();

                var radListView = new RadListView();
                // Each grid's identifier comes from its bound AutomationIndex, so index 2 gives
                // "ImagesView_SlideView_AttachmentFiles_2".
                radListView.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_SlideView_AttachmentFiles_{0}"));
                radListView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                radListView.SetBinding(RadListView.ItemsSourceProperty, new Binding("Attachments"));

                var itemTemplateLoader = new cb();
                var itemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);

                // Slots 0–2 hold this item's template, list view and container, and the parent's
                // values follow from index 3; a parent of length 2 gives length 5, with its
                // entries at 3 and 4.
                var values = new object[parentValues.Length + 3];
                Array.Copy(parentValues, 0, values, 3, parentValues.Length);
                values[0] = itemTemplate;
                values[1] = radListView;
                values[2] = container;
                // This must be set before the template first loads items, because the item loader
                // reads these slots.
                itemTemplateLoader.parentValues = values;
                itemTemplateLoader.root = root;

                radListView.SetValue(RadListView.ItemTemplateProperty, itemTemplate);

                var gridLayout = new ListViewGridLayout();
                gridLayout.SetValue(ListViewGridLayout.SpanCountProperty, 3);
                // Every tile is 250 high, whatever it contains.
                gridLayout.SetValue(ListViewLayoutBase.ItemLengthProperty, 250d);

                var horizontalSpacing = new OnPlatform<double>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { "iOS" }, Value = 10d },
                        new On { Platform = new List<string> { "Android" }, Value = 5d }
                    }
                };
                // The cast resolves the value for the running platform, so a platform not listed
                // here gets 0 spacing.
                gridLayout.SetValue(ListViewLayoutBase.HorizontalItemSpacingProperty, (double)horizontalSpacing);

                var verticalSpacing = new OnPlatform<double>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { "iOS" }, Value = 10d },
                        new On { Platform = new List<string> { "Android" }, Value = 5d }
                    }
                };
                gridLayout.SetValue(ListViewLayoutBase.VerticalItemSpacingProperty, (double)verticalSpacing);

                radListView.SetValue(RadListView.LayoutDefinitionProperty, gridLayout);
                container.SetValue(ContentView.ContentProperty, radListView);
                return container;
            }

            internal sealed partial class cb
            {
                internal object[] parentValues;
                internal EstimatesAttachmentsView root;
            }
        }
    }
}
