using Acr.UserDialogs;
using FSMobileApp.Interfaces;
using FSMobileApp.Helpers;
using FSMobileApp.Models;
using Xamarin.Forms;
using System.Collections.Generic;
using FSMobileApp.Extensions;
using Telerik.XamarinForms.Primitives;
using FFImageLoading.Forms;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Input;

namespace FSMobileApp.Views
{
    public partial class EstimatePresentationView : WorkOrderBaseView
    {
        public EstimatePresentationView()
        {
            // InitializeComponent must run first: materialsRequiredTemplate and AttachmentExpander
            // come from the XAML and are null until it has run.
            InitializeComponent();

            // LoadTemplate runs for every cell the list creates, so each material gets its own
            // cell instance.
            materialsRequiredTemplate.LoadTemplate = () =>
            {
                var cell = new Views.Templates.Cells.MaterialRequiredCell();
                cell.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

                return new ViewCell
                {
                    View = cell
                };
            };

            // Three items per row. Any platform other than iOS or Android matches neither
            // OnPlatform entry and gets a spacing of 0.
            var attachmentFilesView = new RadListView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new Views.Templates.Cells.AttachmentFileGridCell();
                    cell.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

                    return new ViewCell {View = cell};
                }),
                LayoutDefinition = new ListViewGridLayout
                {
                    SpanCount = 3,
                    ItemLength = 250,
                    HorizontalItemSpacing = new OnPlatform<double>()
                    {
                        Platforms =
                        {
                            new On { Platform = new List<string> { "iOS" }, Value = 10d },
                            new On { Platform = new List<string> { "Android" }, Value = 5d }
                        }
                    },
                    VerticalItemSpacing = new OnPlatform<double>()
                    {
                        Platforms =
                        {
                            new On { Platform = new List<string> { "iOS" }, Value = 10d },
                            new On { Platform = new List<string> { "Android" }, Value = 5d }
                        }
                    }
                }
            };
            // With AutomationIndex 2, the AutomationId becomes
            // "ImagesView_SlideView_AttachmentFiles_2".
            attachmentFilesView.SetBinding(Element.AutomationIdProperty,
                new Binding("AutomationIndex", stringFormat: "ImagesView_SlideView_AttachmentFiles_{0}"));
            attachmentFilesView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            // This binding resolves against the BindingContext the view inherits, so the grid
            // follows AttachmentFiles whenever that context changes.
            attachmentFilesView.SetBinding(RadListView.ItemsSourceProperty, new Binding("AttachmentFiles"));

            AttachmentExpander.Content = new ContentView
            {
                Content = attachmentFilesView
            };
        }
    }
}
