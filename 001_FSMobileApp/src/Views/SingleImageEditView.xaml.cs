/*
 * Builds an image page in code that switches between two modes through the view model's IsEditable
 * value. In view mode it shows a black carousel of attachments with left and right arrow buttons.
 * In edit mode it shows a white page with a description editor above one zoomable attachment
 * image. InitializeComponent creates the styles, the navigation bar and the content, and stores
 * the page, the editor and the slide view in fields. The constructor then gives the carousel its
 * item template. Resource lookups try the page's own dictionary first, then the application's.
 */
using FSMobileApp.Views;
using Xamarin.Forms.Xaml;
using System;
using System.IO;
using System.Linq;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using FSMobileApp.Behaviors;
using FSMobileApp.Extension;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views.Templates;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using FSMobileApp.Models;
using FSMobileApp.ViewModels;

namespace FSMobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SingleImageEditView : WorkOrderBaseView
	{

		public SingleImageEditView()
		{
			InitializeComponent();
			// Hides MoreButton, which comes from WorkOrderBaseView, for this page.
			MoreButton.IsVisible = false;

            // This has to run after InitializeComponent, because that method assigns
            // imageCarousel. The factory runs once per slide, so each slide gets its own set of
            // controls.
            imageCarousel.ItemTemplate = new DataTemplate(() =>
            {
                var container = new ContentView();
                AutomationProperties.SetIsInAccessibleTree(container, true);

                var zoomContainer = new PinchToZoomContainer
                {
                    IsClippedToBounds = true
                };
                // The binding source is the page, not the slide's item, so the suffix comes from
                // Position resolved against the page. For example, 2 gives
                // SingleImageEditView_PinchToZoom_2.
                zoomContainer.SetBinding(Element.AutomationIdProperty, new Binding("Position", source: EditImages, stringFormat: "SingleImageEditView_PinchToZoom_{0}"));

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
                            // While the item's IsOffline matches "true", this trigger replaces the
                            // FilePath source with the FileStream bytes. When it stops matching,
                            // the binding set below applies again.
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
                // This is the default source, a file path passed through a converter. The offline
                // trigger above overrides it while that trigger is active.
                image.SetBinding(CachedImage.SourceProperty, new Binding("FilePath", converter: Application.Current.Resources["ImageFileToImageSourceConverter"] as IValueConverter));

                var description = new Label
                {
                    Margin=new Thickness(20, 0),
                    TextColor=(Color)Application.Current.Resources["WhiteColor"], FontSize=(double)(Application.Current.Resources["LittleSize"]as OnIdiom<double>),
                    HorizontalTextAlignment= TextAlignment.Center, MaxLines = -1, LineBreakMode=LineBreakMode.WordWrap
                };
                description.SetBinding(Element.AutomationIdProperty, new Binding("Position", source: EditImages, stringFormat: "SingleImageEditView_Description_{0}"));
                // InverseBool makes the caption show only outside edit mode.
                description.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable", converter: Application.Current.Resources["InverseBool"] as IValueConverter));
                description.SetBinding(Label.TextProperty, new Binding("Description"));

                // The transparent BoxView adds 25 units of space below the caption.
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

		/// <summary>
		/// Holds the page itself. The carousel template uses it as a binding source.
		/// </summary>
		private SingleImageEditView EditImages;
		private MaterialEditor commentEntry;
		private RadSlideView imageCarousel;

		/// <summary>
		/// Row 0 holds the description editor, shown in edit mode only. Row 1 holds both the
		/// carousel and the zoomable image, and their IsEditable bindings are opposites, so only
		/// one of them shows. The navigation bar's columns split 1.9:6.7:1.4.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ResourceDictionary();
			Resources = resources;

			var headerLabelStyle = new Style(typeof(Label));
			headerLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = GetStaticResource("MediumSize") });
			headerLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetStaticResource("DarkestGrayColor") });
			headerLabelStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
			headerLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
			headerLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(15, 0, 0, 0) });
			resources.Add("HeaderLabelStyle", headerLabelStyle);

			var swipeButtonStyle = new Style(typeof(Button));
			swipeButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 90d });
			swipeButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = GetStaticResource("LightGrayColor") });
			swipeButtonStyle.Setters.Add(new Setter { Property = Button.FontFamilyProperty, Value = GetStaticResource("MaterialIcon") });
			swipeButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
			swipeButtonStyle.Setters.Add(new Setter { Property = VisualElement.TranslationYProperty, Value = -5d });
			swipeButtonStyle.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
			swipeButtonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
			resources.Add("SwipeButtonStyle", swipeButtonStyle);

			SetValue(ViewModelLocator.AutoWireViewModelProperty, true);
			NavigationPage.SetHasNavigationBar(this, false);

			// Navigation bar
			var navBarGrid = new Grid();
			navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.9, GridUnitType.Star) });
			navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6.7, GridUnitType.Star) });
			navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.4, GridUnitType.Star) });

			var backStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(0),
				Spacing = 5
			};
			Grid.SetColumn(backStack, 0);
			backStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable", converter: (IValueConverter)GetStaticResource("InverseBool")));

			var backIconLabel = new Label
			{
				AutomationId = "SingleImageEditView_BackIcon",
				Text = MaterialIcon.Back,
				Style = (Style)GetStaticResource("HomeIconStyle")
			};
			backStack.Children.Add(backIconLabel);

			var titleLabel = new Label
			{
				AutomationId = "SingleImageEditView_ImagesViewTitle",
				Text = Translate("ImagesViewTitle"),
				Style = (Style)GetStaticResource("HomeTextStyle")
			};
			backStack.Children.Add(titleLabel);
			navBarGrid.Children.Add(backStack);

			var cancelButton = new Button
			{
				AutomationId = "SingleImageEditView_Cancelbutton",
				BackgroundColor = Color.Transparent,
				Text = "",
				Visual = VisualMarker.Default
			};
			Grid.SetColumn(cancelButton, 0);
			cancelButton.SetBinding(Button.CommandProperty, new Binding("CancelCommand"));
			navBarGrid.Children.Add(cancelButton);

			var cancelLabel = new Label
			{
				AutomationId = "SingleImageEditView_CancelNavTitle",
				Text = Translate("CancelNavTitle"),
				HorizontalTextAlignment = TextAlignment.Start,
				Style = (Style)GetStaticResource("NavTitleLabelStyle")
			};
			Grid.SetColumn(cancelLabel, 0);
			cancelLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable"));
			var cancelTap = new TapGestureRecognizer
			{
				AutomationId = "SingleImageEditView_CancelCommand",
				NumberOfTapsRequired = 1
			};
			cancelTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("CancelCommand"));
			cancelLabel.GestureRecognizers.Add(cancelTap);
			navBarGrid.Children.Add(cancelLabel);

			var editTitleLabel = new Label
			{
				AutomationId = "SingleImageEditView_EditImagesViewTitle",
				Text = Translate("EditImagesViewTitle"),
				FontAttributes = FontAttributes.Bold,
				Style = (Style)GetStaticResource("NavTitleLabelStyle")
			};
			Grid.SetColumn(editTitleLabel, 1);
			editTitleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable"));
			navBarGrid.Children.Add(editTitleLabel);

			var doneLabel = new Label
			{
				AutomationId = "SingleImageEditView_DoneTitle",
				Text = Translate("DoneLowerTitle"),
				TextDecorations = TextDecorations.Underline,
				HorizontalTextAlignment = TextAlignment.End,
				Style = (Style)GetStaticResource("NavTitleLabelStyle")
			};
			Grid.SetColumn(doneLabel, 2);
			doneLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable"));
			var saveTap = new TapGestureRecognizer
			{
				AutomationId = "SingleImageEditView_SaveCommand",
				NumberOfTapsRequired = 1
			};
			saveTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SaveCommand"));
			doneLabel.GestureRecognizers.Add(saveTap);
			navBarGrid.Children.Add(doneLabel);

			SetValue(NavBarContentProperty, navBarGrid);

			// Main content
			var mainGrid = new Grid
			{
				Padding = new Thickness(0),
				RowSpacing = 10,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White
			};
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Star) });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });

			var viewModeTrigger = new DataTrigger(typeof(Grid)) { Binding = new Binding("IsEditable"), Value = "false" };
			viewModeTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Black });
			mainGrid.Triggers.Add(viewModeTrigger);

			var editModeTrigger = new DataTrigger(typeof(Grid)) { Binding = new Binding("IsEditable"), Value = "true" };
			editModeTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
			mainGrid.Triggers.Add(editModeTrigger);

			var descriptionStack = new StackLayout { Padding = new Thickness(0) };
			Grid.SetRow(descriptionStack, 0);
			descriptionStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable"));
			var collapseTrigger = new DataTrigger(typeof(StackLayout)) { Binding = new Binding("IsEditable"), Value = "false" };
			collapseTrigger.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 0d });
			descriptionStack.Triggers.Add(collapseTrigger);

			var descriptionLabel = new Label
			{
				AutomationId = "SingleImageEditView_DescriptionStaticLabel",
				Margin = new Thickness(15, 20, 10, 0),
				Text = Translate("DescriptionStaticLabel"),
				Style = (Style)GetStaticResource("HeaderLabelStyle"),
				FontSize = (double)GetStaticResource("MediumSize")
			};
			descriptionStack.Children.Add(descriptionLabel);

			var descriptionFrame = new MaterialFrame
			{
				ShadowColor = (Color)GetStaticResource("ShadowBlueColor"),
				OutlineColor = (Color)GetStaticResource("ShadowBlueColor"),
				Padding = new Thickness(0, 8),
				HasShadow = false,
				Margin = new Thickness(0, 4)
			};

			var commentEditor = new MaterialEditor
			{
				AutomationId = "SingleImageEditView_CommentEntry",
				Margin = new Thickness(10, 0),
				PlaceholderColor = (Color)GetStaticResource("GrayColor"),
				Placeholder = Translate("DescriptionPlaceHolder"),
				BackgroundColor = Color.White,
				FontSize = (double)GetStaticResource("MediumSize"),
				HeightRequest = 80,
				TextColor = (Color)GetStaticResource("DarkestGrayColor")
			};
			commentEditor.SetBinding(Editor.TextProperty, new Binding("Attachment.Description"));
			commentEditor.Behaviors.Add(new MaxLengthValidationBehavior { MaxLength = 1024 });

			descriptionFrame.Content = commentEditor;
			descriptionStack.Children.Add(descriptionFrame);
			mainGrid.Children.Add(descriptionStack);

			var carouselGrid = new Grid
			{
				Padding = new Thickness(0),
				RowSpacing = 10,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(carouselGrid, 1);
			carouselGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable", converter: (IValueConverter)GetStaticResource("InverseBool")));
			carouselGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			carouselGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
			carouselGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			var slideView = new RadSlideView
			{
				AutomationId = "SingleImageEditView_SaveCommand",
				Padding = new Thickness(10, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetColumnSpan(slideView, 3);
			AutomationProperties.SetIsInAccessibleTree(slideView, true);
			slideView.SetBinding(RadSlideView.ItemsSourceProperty, new Binding("AttachmentsForCarousel"));
			slideView.SetBinding(RadSlideView.SelectedIndexProperty, new Binding("Position", BindingMode.TwoWay));
			slideView.SetValue(RadSlideView.IsSwipingEnabledProperty, false);
			slideView.SetValue(RadSlideView.ShowIndicatorsProperty, false);
			slideView.SetValue(RadSlideView.ShowButtonsProperty, false);
			slideView.Style = (Style)GetStaticResource("ImageSliderViewStyle");

			carouselGrid.Children.Add(slideView);

			var swipeLeftButton = new Button { HorizontalOptions = LayoutOptions.StartAndExpand };
			Grid.SetColumn(swipeLeftButton, 0);
			swipeLeftButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLeftSwipeButtonShow"));
			swipeLeftButton.Style = (Style)GetStaticResource("SwipeButtonStyle");
			swipeLeftButton.Text = MaterialIcon.ArrowLeft;
			swipeLeftButton.SetBinding(Button.CommandProperty, new Binding("SwipeLeftCommand"));
			carouselGrid.Children.Add(swipeLeftButton);

			var swipeRightButton = new Button { HorizontalOptions = LayoutOptions.EndAndExpand };
			Grid.SetColumn(swipeRightButton, 2);
			swipeRightButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRightSwipeButtonShow"));
			swipeRightButton.Style = (Style)GetStaticResource("SwipeButtonStyle");
			swipeRightButton.Text = MaterialIcon.ArrowRight;
			swipeRightButton.SetBinding(Button.CommandProperty, new Binding("SwipeRightCommand"));
			carouselGrid.Children.Add(swipeRightButton);
			mainGrid.Children.Add(carouselGrid);

			var zoomContainer = new PinchToZoomContainer
			{
				AutomationId = "SingleImageEditView_PinchToZoom",
				IsClippedToBounds = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(zoomContainer, 1);
			zoomContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable"));

			var attachmentImage = new CachedImage
			{
				AutomationId = "SingleImageEditView_FilePath",
				CacheType = CacheType.All,
				Margin = new Thickness(20, 15),
				Aspect = Aspect.AspectFit,
				RetryCount = 1,
				RetryDelay = 2000,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("notfound.png"),
				LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("loaderr.gif")
			};
			Grid.SetRow(attachmentImage, 1);
			attachmentImage.SetBinding(CachedImage.SourceProperty, new Binding("Attachment.FilePath"));

			var offlineTrigger = new DataTrigger(typeof(CachedImage)) { Binding = new Binding("Attachment.IsOffline"), Value = "true" };
			offlineTrigger.Setters.Add(new Setter
			{
				Property = CachedImage.SourceProperty,
				Value = new Binding("Attachment.FileStream", converter: (IValueConverter)GetStaticResource("ByteToImageSourceConverter"))
			});
			attachmentImage.Triggers.Add(offlineTrigger);

			zoomContainer.Content = attachmentImage;
			mainGrid.Children.Add(zoomContainer);

			var separator = new BoxView
			{
				HeightRequest = 1,
				VerticalOptions = LayoutOptions.Start,
				Opacity = 0.3,
				BackgroundColor = Color.WhiteSmoke,
				TranslationY = -5
			};
			Grid.SetRow(separator, 2);
			separator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable", converter: (IValueConverter)GetStaticResource("InverseBool")));
			mainGrid.Children.Add(separator);

			EditImages = this;
			commentEntry = commentEditor;
			imageCarousel = slideView;

			SetValue(MainContentProperty, mainGrid);
		}

		/// <summary>
		/// Keys the page defines, such as HeaderLabelStyle and SwipeButtonStyle, are found here.
		/// All other keys fall through to the application resources.
		/// </summary>
		private object GetStaticResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return value;
			}

			return Application.Current.Resources[key];
		}

		private static string Translate(string key)
		{
			// Passes a null service provider and casts the result to a string.
			return (string)new TranslateExtension { Text = key }.ProvideValue(null);
		}
	}
}
