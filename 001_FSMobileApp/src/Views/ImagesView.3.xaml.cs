using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.DataModels;
using FSMobileApp.Managers;
using EvleLio.ViewModels;
using EvleLio.ViewModels.DataModels;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagesView : WorkOrderBaseView
    {
        public ImagesView()
        {
            InitializeComponent();
        }

        private DataTemplate CreateAttachmentFilesTemplate()
        {
            // The factory runs once per slide, so every slide gets its own list view bound to that
            // slide's data.
            return new DataTemplate(() =>
            {
                var container = new ContentView();

                var listView = new RadListView();
                // The identifier comes from the slide's AutomationIndex, so each slide's list gets
                // its own identifier; an index of 2 yields
                // "ImagesView_SlideView_AttachmentFiles_2".
                listView.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_SlideView_AttachmentFiles_{0}"));
                AutomationProperties.SetIsInAccessibleTree(listView, true);
                listView.SetBinding(RadListView.ItemsSourceProperty, new Binding("AttachmentFiles"));
                listView.ItemTemplate = new DataTemplate(CreateAttachmentFileItem);

                // Platforms other than iOS and Android get no spacing.
                double spacing = Device.RuntimePlatform == Device.iOS ? 10
                    : Device.RuntimePlatform == Device.Android ? 5
                    : 0;

                listView.LayoutDefinition = new ListViewGridLayout
                {
                    SpanCount = 3,
                    HorizontalItemSpacing = spacing,
                    VerticalItemSpacing = spacing
                };

                container.Content = listView;
                return container;
            });
        }
    }
}
