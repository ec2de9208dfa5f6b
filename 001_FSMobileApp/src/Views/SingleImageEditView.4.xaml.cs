using FFImageLoading.Cache;
using FFImageLoading.Forms;
using FSMobileApp.Renderer;
using FSMobileApp.Views.Templates;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleImageEditView : WorkOrderBaseView
    {
        public SingleImageEditView()
        {
            InitializeComponent();

            // Each carousel item is built in code rather than XAML; the factory runs once per
            // realized item, so every object created here is per-photo and bindings without a
            // source resolve against that photo's data.
            imageCarousel.ItemTemplate = new DataTemplate(() =>
            {
                var container = new ContentView();
                AutomationProperties.SetIsInAccessibleTree(container, true);

                var zoomContainer = new PinchToZoomContainer
                {
                    IsClippedToBounds = true
                };
                // Automation ids bind to the carousel's Position, so every rendered item carries
                // the current index rather than its own; ids change as the user swipes.
                zoomContainer.SetBinding(Element.AutomationIdProperty, new Binding("Position", source: EditImages, stringFormat: "SingleImageEditView_PinchToZoom_{0}"));

                // RetryCount 1 with RetryDelay 2000 gives one extra attempt two seconds after a
                // failure before the notfound placeholder shows.
                var image = new CachedImage
                {
                    CacheType = CacheType.All,
                    Margin = new Thickness(20, 15),
                    Aspect = Aspect.AspectFit,
                    RetryCount = 1,
                    RetryDelay = 2000,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("notfound.png"),
                    LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("loaderr.gif"),
                    Triggers =
                    {
                        new DataTrigger(typeof(CachedImage))
                        {
                            // The trigger's setter takes precedence over the FilePath binding
                            // below while IsOffline matches "true", so offline photos load from
                            // the stored FileStream bytes; when it stops matching, the FilePath
                            // source applies again.
                            Binding = new Binding("IsOffline"),
                            Value="true",
                            Setters =
                            {
                                new Setter
                                {
                                    Property=CachedImage.SourceProperty,
                                    Value=new Binding("FileStream", converter:Application.Current.Resources["ByteToImageSourceConverter"] as IValueConverter)
                                }
                            }
                        }
                    }
                };
                image.SetBinding(Element.AutomationIdProperty, new Binding("Position", source: EditImages, stringFormat: "SingleImageEditView_FilePath_{0}"));
                image.SetBinding(CachedImage.SourceProperty, new Binding("FilePath", converter: Application.Current.Resources["ImageFileToImageSourceConverter"] as IValueConverter));

                // MaxLines -1 with word wrap lets long descriptions grow without truncation.
                var description = new Label
                {
                    Margin=new Thickness(20, 0),
                    TextColor=(Color)Application.Current.Resources["WhiteColor"], FontSize=(double)(Application.Current.Resources["LittleSize"]as OnIdiom<double>),
                    HorizontalTextAlignment= TextAlignment.Center, MaxLines = -1, LineBreakMode=LineBreakMode.WordWrap
                };
                description.SetBinding(Element.AutomationIdProperty, new Binding("Position", source: EditImages, stringFormat: "SingleImageEditView_Description_{0}"));
                // Description is shown only when the photo is not editable.
                description.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable", converter: Application.Current.Resources["InverseBool"] as IValueConverter));
                description.SetBinding(Label.TextProperty, new Binding("Description"));

                // The transparent 25-unit box keeps space under the description so it is not flush
                // with the bottom edge.
                zoomContainer.Content = new StackLayout
                {
                    Children =
                    {
                        image,
                        description,
                        new BoxView
                        {
                            HeightRequest=25,
                            BackgroundColor=Color.Transparent
                        }
                    }
                };

                container.Content = zoomContainer;
                return container;
            });
        }
    }
}
