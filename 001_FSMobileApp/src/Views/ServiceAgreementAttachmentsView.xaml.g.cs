using Xamarin.Forms;
using Xamarin.Forms.Internals;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using FSMobileApp.Views.Templates;
using FSMobileApp.Views.Templates.Cells;

namespace FSMobileApp.Views {
    public partial class ServiceAgreementAttachmentsView : WorkOrderBaseView {

        object LoadDataTemplate () {
            var attachmentCell = new ServiceAgreementAttachmentCell();
            var viewCell = new ViewCell();
            var ns = new NameScope();
            NameScope.SetNameScope (viewCell, ns);
            ((INameScope)ns).RegisterName ("JobSiteImageCell", attachmentCell);
            if (attachmentCell.StyleId == null)
                attachmentCell.StyleId = "JobSiteImageCell";
            AutomationProperties.SetIsInAccessibleTree (viewCell, true);
            AutomationProperties.SetIsInAccessibleTree (attachmentCell, true);
            attachmentCell.SetBinding(ServiceAgreementAttachmentCell.OpenPopUpCommandProperty,
                new Binding("BindingContext.OpenPopUpCommand", source: ServiceAgreementAttach));
            attachmentCell.SetBinding(ServiceAgreementAttachmentCell.SelectedActionCommandProperty,
                new Binding("BindingContext.SelectedActionCommand", source: ServiceAgreementAttach));
            viewCell.View = attachmentCell;
            return viewCell;
        }

        object LoadDataTemplate1 () {
            var imageView = new CachedImage();
            var imageLayout = new StackLayout();
            var zoomContainer = new PinchToZoomContainer();
            var contentView = new ContentView();
            var ns = new NameScope();
            NameScope.SetNameScope (contentView, ns);
            ((INameScope)ns).RegisterName ("imageview", imageView);
            if (imageView.StyleId == null)
                imageView.StyleId = "imageview";
            zoomContainer.SetBinding(Element.AutomationIdProperty,
                new Binding("AutomationIndex", stringFormat: "ServiceAgreementAttachmentsView_PinchToZoom_{0}"));
            zoomContainer.SetValue(Xamarin.Forms.Layout.IsClippedToBoundsProperty, true);
            imageLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            imageLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            imageLayout.Spacing = 0.0;
            imageLayout.Padding = new Thickness(0);
            imageView.SetBinding(Element.AutomationIdProperty,
                new Binding("AutomationIndex", stringFormat: "ServiceAgreementAttachmentsView_Image_{0}"));
            imageView.SetBinding(CachedImage.SourceProperty, new Binding("ImagePathUrl"));
            imageView.BackgroundColor = Color.Transparent;
            imageView.HorizontalOptions = LayoutOptions.FillAndExpand;
            imageView.VerticalOptions = LayoutOptions.FillAndExpand;
            imageView.SetValue(CachedImage.ErrorPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("notfound.png"));
            imageView.SetValue(CachedImage.CacheTypeProperty, (CacheType?)CacheType.All);
            imageLayout.Children.Add (imageView);
            zoomContainer.SetValue(ContentView.ContentProperty, imageLayout);
            contentView.Content = zoomContainer;
            return contentView;
        }
    }
}
