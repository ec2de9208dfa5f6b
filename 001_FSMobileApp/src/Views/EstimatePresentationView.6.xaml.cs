using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    public partial class EstimatePresentationView : WorkOrderBaseView
    {
        private DataTemplate CreateAttachmentsSlideTemplate()
        {
            // The factory runs once per slide, so every slide builds a separate list bound to its
            // own Attachments.
            return new DataTemplate(() =>
            {
                var attachmentsList = new RadListView();
                // Each slide's list gets its own automation id from its AutomationIndex, so index
                // 2 gives "ImagesView_SlideView_AttachmentFiles_2".
                attachmentsList.SetBinding(AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_SlideView_AttachmentFiles_{0}"));
                AutomationProperties.SetIsInAccessibleTree(attachmentsList, true);
                attachmentsList.SetBinding(RadListView.ItemsSourceProperty, new Binding("Attachments"));
                attachmentsList.ItemTemplate = CreateAttachmentItemTemplate();
                attachmentsList.LayoutDefinition = new ListViewGridLayout
                {
                    SpanCount = 3,
                    ItemLength = 250d,
                    HorizontalItemSpacing = GetAttachmentItemSpacing(),
                    VerticalItemSpacing = GetAttachmentItemSpacing()
                };

                return new ContentView { Content = attachmentsList };
            });
        }

        /// <summary>
        /// Used for both axes, and any platform other than iOS or Android gets no gap.
        /// </summary>
        private static double GetAttachmentItemSpacing()
        {
            if (Device.RuntimePlatform == Device.iOS)
                return 10d;
            if (Device.RuntimePlatform == Device.Android)
                return 5d;
            return 0d;
        }
    }
}
