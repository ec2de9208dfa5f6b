using FFImageLoading.Cache;
using FFImageLoading.Forms;
using FSMobileApp.Behaviors;
using FSMobileApp.Extension;
using FSMobileApp.Labels;
using FSMobileApp.ViewModels;
using Syncfusion.Pdf;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	
    public partial class MaterialItemDetailsView : ContentView
    {
        public MaterialItemDetailsView ()
		{
			InitializeComponent ();
		}

        private DataTemplate CreateAttachmentItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { RowSpacing = 0 };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });

                var frame = new Frame
                {
                    Padding = new Thickness(0, 5, 0, 5),
                    Margin = new Thickness(0, 10, 0, 0),
                    HasShadow = false,
                    BorderColor = Color.Transparent,
                    CornerRadius = 10f
                };

                var selectedTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "true"
                };
                selectedTrigger.Setters.Add(new Setter
                {
                    Property = Frame.BorderColorProperty,
                    Value = GetResource("ShadowBlueColor")
                });
                frame.Triggers.Add(selectedTrigger);

                // Clears the border again when IsSelected turns false; without this, a deselected
                // tile would keep its highlight.
                var notSelectedTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "false"
                };
                notSelectedTrigger.Setters.Add(new Setter
                {
                    Property = Frame.BorderColorProperty,
                    Value = Color.Transparent
                });
                frame.Triggers.Add(notSelectedTrigger);

                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 70,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    CacheType = CacheType.All,
                    ErrorPlaceholder = ImageSource.FromFile("notfound.png")
                };
                // For an AutomationIndex of 3 this gives "AttachmentsList_AttachmentPath3", so
                // each tile has its own id.
                image.SetBinding(AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "AttachmentsList_AttachmentPath{0}"));
                image.SetBinding(CachedImage.SourceProperty, new Binding("AttachmentPath"));

                frame.Content = image;
                grid.Children.Add(frame);

                // The button has no text and a transparent background. It is added after the frame
                // in the same grid cell, so it covers the image and takes taps across the whole
                // tile.
                var button = new Button
                {
                    Visual = VisualMarker.Default,
                    BackgroundColor = Color.Transparent,
                    Text = ""
                };
                button.SetBinding(AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "AttachmentsList_ImageTap{0}"));
                // Each tile's command comes from the element named MaterialItemDetailsPage, not
                // from the tile's own item. The "." parameter passes that item, so the action
                // knows which attachment was tapped.
                button.SetBinding(Button.CommandProperty, new Binding("ImageTapCommand", source: FindByName("MaterialItemDetailsPage")));
                button.SetBinding(Button.CommandParameterProperty, new Binding("."));
                grid.Children.Add(button);

                return grid;
            });
        }

        /// <summary>
        /// Resources on this view win over application-wide ones; null if neither has the key.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }
    }
}
