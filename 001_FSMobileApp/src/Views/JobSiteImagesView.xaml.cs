/*
 * Builds this page in code: a list of a work order's job-site image attachments, plus a popup that
 * shows one attachment at a time with pinch-to-zoom. The view model drives the popup through the
 * "RadSlidePickerDailog" message. True makes the overlay, dialog and frame visible and fades the
 * frame in. False fades it out and then hides them. List rows and popup slides come from two
 * nested template classes whose LoadDataTemplate runs once per item. Pressing back asks the view
 * model to remove its downloader before normal back handling.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using FSMobileApp.ViewModels;
using FSMobileApp.Behaviors;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms.Xaml;
using FSMobileApp.Views.Templates.Cells;
using FSMobileApp.Extension;
using FFImageLoading.Forms;
using FFImageLoading.Cache;
using FSMobileApp.Views.Templates;
using Xamarin.Forms.Internals;
using FSMobileApp.Helpers;
using FSMobileApp.Models;
using Plugin.Permissions.Abstractions;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobSiteImagesView : WorkOrderBaseView
    {
        public JobSiteImagesView()
        {
            InitializeComponent();
            MoreButton.IsVisible = false;
            // Unsubscribing first means this page instance has one handler for this message, even
            // if it was already subscribed.
            MessagingCenter.Unsubscribe<JobSiteImagesViewModel, bool>(this, "RadSlidePickerDailog");
            MessagingCenter.Subscribe<JobSiteImagesViewModel, bool>(this, "RadSlidePickerDailog", (sender,arg) =>
            {
                PickerDailogVisible(arg);
            });
        }
        
        /// <summary>
        /// Showing makes the elements visible before the fade so the animation can be seen. Hiding
        /// waits until after the fade-out to remove visibility, so the frame does not vanish
        /// abruptly.
        /// </summary>
        async void PickerDailogVisible(bool flag)
        {
            if (flag)
            {
                VisiblePickerElement(flag);
                // The spinner sits in the same popup row as the slide grid. It was added first, so
                // the slides draw over it once an image is shown.
                activityIndicator.IsRunning = true;
                await PickerContainer.FadeTo(1, 500);
                await Task.Delay(500);
                // After the 500 ms fade and a further 500 ms wait, opacity is set to its final
                // value. A full show or hide therefore takes about one second.
                PickerContainer.Opacity = 1;
            }
            else
            {
                activityIndicator.IsRunning = false;
                await PickerContainer.FadeTo(0, 500);
                await Task.Delay(500);
                PickerContainer.Opacity = 0;
                VisiblePickerElement(flag);
            }
        }

        void VisiblePickerElement(bool flag)
        {
            PickerDailog.IsVisible = flag;
            PickerOverlay.IsVisible = flag;
            PickerContainer.IsVisible = flag;
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is JobSiteImagesViewModel viewModel)
            {
                // Cleanup only happens when BindingContext is a JobSiteImagesViewModel. Otherwise
                // back handling proceeds without it.
                viewModel.RemoveDownloader();
            }

            return base.OnBackButtonPressed();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Each new size allocation makes the popup's inner layout match the page width.
            GridInnerLayout.WidthRequest = width;
        }

        /// <summary>
        /// These fields are assigned only in InitializeComponent, so they are null until the
        /// constructor has called it.
        /// </summary>
        private JobSiteImagesView JobSiteImageView;
        private ListView jobsiteImagesListView;
        private BoxView PickerOverlay;
        private Grid PickerDailog;
        private Frame PickerContainer;
        private Grid GridInnerLayout;
        private ActivityIndicator activityIndicator;
        private Button CloseButton;

        private sealed partial class AttachmentItemTemplate
        {
            /// <summary>
            /// parentValues lists the enclosing elements, from the template outward to the page.
            /// LoadDataTemplate reads only root.
            /// </summary>
            internal object[] parentValues;
            internal JobSiteImagesView root;

            /// <summary>
            /// One row of the attachments list: the job-site image cell, whose commands come from
            /// the page's BindingContext because the row's own BindingContext is its attachment.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var attachmentCell = new JobSiteImageCell();
                var viewCell = new ViewCell();
                var nameScope = new NameScope();
                NameScope.SetNameScope(viewCell, nameScope);
                ((INameScope)nameScope).RegisterName("JobSiteImageCell", attachmentCell);
                if (attachmentCell.StyleId == null)
                    attachmentCell.StyleId = "JobSiteImageCell";
                AutomationProperties.SetIsInAccessibleTree(attachmentCell, true);
                attachmentCell.AutomationId = "JobSiteImagesView_JobSiteImageCell";
                // Using root as the binding source resolves the path against the page's view model
                // rather than the row's attachment.
                attachmentCell.SetBinding(JobSiteImageCell.OpenPopUpCommandProperty,
                    new Binding("BindingContext.OpenPopUpCommand", source: root));
                attachmentCell.SetBinding(JobSiteImageCell.SelectedActionCommandProperty,
                    new Binding("BindingContext.SelectedActionCommand", source: root));
                viewCell.View = attachmentCell;
                return viewCell;
            }
        }

        private sealed partial class AttachmentSlideTemplate
        {
            internal object[] parentValues;
            internal JobSiteImagesView root;

            /// <summary>
            /// One slide of the image popup: the attachment's picture inside a pinch-to-zoom
            /// container.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var imageView = new CachedImage();
                var imageLayout = new StackLayout();
                var zoomContainer = new PinchToZoomContainer();
                var contentView = new ContentView();
                var nameScope = new NameScope();
                NameScope.SetNameScope(contentView, nameScope);
                ((INameScope)nameScope).RegisterName("imageview", imageView);
                if (imageView.StyleId == null)
                    imageView.StyleId = "imageview";
                zoomContainer.SetBinding(Element.AutomationIdProperty,
                    new Binding("AutomationIndex", stringFormat: "AttachmentSlider_PinchToZoom_{0}"));
                zoomContainer.SetValue(Xamarin.Forms.Layout.IsClippedToBoundsProperty, true);
                imageLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                imageLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                imageLayout.Spacing = 0.0;
                imageLayout.Padding = new Thickness(0);
                imageView.SetBinding(Element.AutomationIdProperty,
                    new Binding("AutomationIndex", stringFormat: "AttachmentSlider_ImagePathUrl_{0}"));
                imageView.SetBinding(CachedImage.SourceProperty, new Binding("ImagePathUrl"));
                imageView.BackgroundColor = Color.Transparent;
                imageView.HorizontalOptions = LayoutOptions.FillAndExpand;
                imageView.VerticalOptions = LayoutOptions.FillAndExpand;
                // If ImagePathUrl cannot be loaded, notfound.png is shown instead.
                imageView.SetValue(CachedImage.ErrorPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("notfound.png"));
                // CacheType.All lets FFImageLoading keep the image in both its memory and disk
                // caches.
                imageView.SetValue(CachedImage.CacheTypeProperty, (CacheType?)CacheType.All);
                imageLayout.Children.Add(imageView);
                zoomContainer.SetValue(ContentView.ContentProperty, imageLayout);
                contentView.Content = zoomContainer;
                return contentView;
            }
        }

        /// <summary>
        /// Builds the whole page in code. FindResource checks page Resources before application
        /// resources, so HomeIconStyle must be added before the labels that use it. The back button
        /// is disabled while ItemDetailPopup is true. The popup's RadSlideView binds
        /// AttachmentsForCarousel and a two-way PositionIndex. Swiping and built-in buttons are
        /// turned off, so only the arrow buttons' SwipeLeftCommand and SwipeRightCommand change the
        /// slide. The transparent CloseButton sits over the close icon label so taps run
        /// ClosePopUpCommand.
        /// </summary>
        private void InitializeComponent()
        {
            object FindResource(string key)
            {
                if (Resources != null && Resources.TryGetValue(key, out object value))
                    return value;
                return Application.Current.Resources[key];
            }

            string Translate(string text)
            {
                return (string)new TranslateExtension { Text = text }.ProvideValue(null);
            }

            JobSiteImageView = this;

            var pageResources = new ResourceDictionary();
            Resources = pageResources;

            var homeIconStyle = new Style(typeof(Label));
            homeIconStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = FindResource("BigSize") });
            homeIconStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("WhiteColor") });
            homeIconStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = FindResource("MaterialIcon") });
            homeIconStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            homeIconStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            homeIconStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            pageResources.Add("HomeIconStyle", homeIconStyle);

            var swipeButtonStyle = new Style(typeof(Button));
            swipeButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 90d });
            swipeButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = FindResource("LightGrayColor") });
            swipeButtonStyle.Setters.Add(new Setter { Property = Button.FontFamilyProperty, Value = FindResource("MaterialIcon") });
            swipeButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            swipeButtonStyle.Setters.Add(new Setter { Property = VisualElement.TranslationYProperty, Value = -5d });
            swipeButtonStyle.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
            swipeButtonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            pageResources.Add("SwipeButtonStyle", swipeButtonStyle);

            SetValue(ViewModelLocator.AutoWireViewModelProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);
            Resources = pageResources;

            // Navigation bar
            var navBarGrid = new Grid();
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5.4, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.1, GridUnitType.Star) });

            var backStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
                Spacing = 5,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(backStack, 0);

            var backIconLabel = new Label
            {
                AutomationId = "JobSiteImagesView_BackTitle",
                Text = MaterialIcon.Back,
                Style = (Style)FindResource("HomeIconStyle")
            };
            backStack.Children.Add(backIconLabel);

            var customerInfoLabel = new Label
            {
                AutomationId = "JobSiteImagesView_CustomerInfoTitle",
                Text = Translate("CustomerInfo"),
                Style = (Style)FindResource("HomeTextStyle")
            };
            backStack.Children.Add(customerInfoLabel);
            navBarGrid.Children.Add(backStack);

            var backButton = new Button { AutomationId = "JobSiteImagesView_BackButton" };
            Grid.SetColumn(backButton, 0);
            backButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("ItemDetailPopup", converter: (IValueConverter)FindResource("InverseBool")));
            backButton.BackgroundColor = Color.Transparent;
            backButton.Text = "";
            backButton.SetBinding(Button.CommandProperty, "BackPressed");
            backButton.Visual = VisualMarker.Default;
            navBarGrid.Children.Add(backButton);

            var documentsTitleLabel = new Label { AutomationId = "JobSiteImagesView_DocumentsButtonTitle" };
            Grid.SetColumn(documentsTitleLabel, 1);
            documentsTitleLabel.Text = Translate("DocumentsButtonTitle");
            documentsTitleLabel.FontAttributes = FontAttributes.Bold;
            documentsTitleLabel.Style = (Style)FindResource("NavTitleLabelStyle");
            navBarGrid.Children.Add(documentsTitleLabel);

            SetValue(NavBarContentProperty, navBarGrid);

            // Main content
            var mainGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 20, 0, 0)
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            jobsiteImagesListView = new ListView { AutomationId = "JobSiteImagesView_AttachmentsList" };
            AutomationProperties.SetIsInAccessibleTree(jobsiteImagesListView, true);
            jobsiteImagesListView.SetBinding(VisualElement.HeightRequestProperty,
                new Binding("ItemsSource.Count", converter: (IValueConverter)FindResource("HeightCalculateConverter"), source: jobsiteImagesListView));
            jobsiteImagesListView.VerticalOptions = LayoutOptions.FillAndExpand;
            jobsiteImagesListView.HasUnevenRows = true;
            jobsiteImagesListView.Footer = " ";
            jobsiteImagesListView.SetBinding(ListView.ItemsSourceProperty, "JobSiteAttachments");
            jobsiteImagesListView.RowHeight = 72;
            jobsiteImagesListView.SelectionMode = ListViewSelectionMode.None;

            var headerGrid = new Grid { ColumnSpacing = 10 };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            var completedDateHeader = new Label
            {
                AutomationId = "AttachmentsList_Header_WOCompletedDateTitle",
                Style = (Style)FindResource("ListHeaderTitleLabelStyle"),
                FontSize = (double)FindResource("MidMediumSize"),
                Text = Translate("WOCompletedDateTitle"),
                Margin = new Thickness(10, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(completedDateHeader, 0);
            headerGrid.Children.Add(completedDateHeader);

            var workOrderNumberHeader = new Label
            {
                AutomationId = "AttachmentsList_Header_WorkOrderNumberTitle",
                Style = (Style)FindResource("ListHeaderTitleLabelStyle"),
                FontSize = (double)FindResource("MidMediumSize"),
                Text = Translate("WorkOrderNumberTitle"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(workOrderNumberHeader, 1);
            headerGrid.Children.Add(workOrderNumberHeader);

            var imageDescriptionHeader = new Label
            {
                AutomationId = "AttachmentsList_Header_ImageDescriptionTitle",
                Style = (Style)FindResource("ListHeaderTitleLabelStyle"),
                FontSize = (double)FindResource("MidMediumSize"),
                Text = Translate("ImageDescriptionTitle"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(imageDescriptionHeader, 2);
            headerGrid.Children.Add(imageDescriptionHeader);

            var imageDateHeader = new Label
            {
                AutomationId = "AttachmentsList_Header_ImageDateTitle",
                Style = (Style)FindResource("ListHeaderTitleLabelStyle"),
                FontSize = (double)FindResource("MidMediumSize"),
                Text = Translate("ImageDateTitle"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(imageDateHeader, 3);
            headerGrid.Children.Add(imageDateHeader);

            var headerSeparator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)FindResource("ShadowBlueColor")
            };
            Grid.SetColumnSpan(headerSeparator, 5);
            Grid.SetRow(headerSeparator, 1);
            headerGrid.Children.Add(headerSeparator);

            jobsiteImagesListView.Header = headerGrid;

            var attachmentItemTemplate = new DataTemplate();
            var attachmentItemLoader = new AttachmentItemTemplate
            {
                parentValues = new object[] { attachmentItemTemplate, jobsiteImagesListView, mainGrid, this },
                root = this
            };
            ((Xamarin.Forms.Internals.IDataTemplate)attachmentItemTemplate).LoadTemplate = attachmentItemLoader.LoadDataTemplate;
            jobsiteImagesListView.ItemTemplate = attachmentItemTemplate;
            mainGrid.Children.Add(jobsiteImagesListView);

            PickerOverlay = new BoxView
            {
                IsVisible = false,
                Opacity = 0.5,
                Margin = new Thickness(0, -20, 0, 0),
                BackgroundColor = (Color)FindResource("GrayColor"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRowSpan(PickerOverlay, 1);
            mainGrid.Children.Add(PickerOverlay);

            // Image popup
            PickerDailog = new Grid();
            PickerDailog.SetBinding(VisualElement.IsVisibleProperty, "ItemDetailPopup");
            PickerDailog.Padding = new Thickness(0);
            Grid.SetRowSpan(PickerDailog, 1);
            PickerDailog.Margin = new Thickness(50, -20, 50, 0);
            PickerDailog.VerticalOptions = LayoutOptions.CenterAndExpand;
            PickerDailog.HorizontalOptions = LayoutOptions.CenterAndExpand;

            PickerContainer = new Frame
            {
                IsVisible = false,
                CornerRadius = 10f,
                Padding = new Thickness(0),
                BackgroundColor = (Color)FindResource("WhiteColor"),
                VerticalOptions = LayoutOptions.End,
                Visual = VisualMarker.Material
            };

            GridInnerLayout = new Grid { BackgroundColor = Color.Transparent };

            var innerFrame = new Frame
            {
                Visual = VisualMarker.Default,
                Padding = new Thickness(0),
                CornerRadius = 10f,
                BackgroundColor = (Color)FindResource("WhiteColor")
            };

            var popupGrid = new Grid { Padding = new Thickness(0, 10) };
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(700) });
            popupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
            popupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            popupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });

            activityIndicator = new ActivityIndicator
            {
                AutomationId = "JobSiteImagesView_Popup_Indicator",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 50
            };
            Grid.SetRow(activityIndicator, 1);
            Grid.SetColumnSpan(activityIndicator, 3);
            popupGrid.Children.Add(activityIndicator);

            var slideGrid = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(slideGrid, 1);
            Grid.SetColumnSpan(slideGrid, 3);
            slideGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            slideGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            slideGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var attachmentSlideView = new Telerik.XamarinForms.Primitives.RadSlideView();
            Grid.SetColumnSpan(attachmentSlideView, 3);
            attachmentSlideView.AutomationId = "JobSiteImagesView_AttachmentSlideView";
            AutomationProperties.SetIsInAccessibleTree(attachmentSlideView, true);
            attachmentSlideView.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(10, 0));
            attachmentSlideView.SetBinding(Telerik.XamarinForms.Primitives.RadSlideView.ItemsSourceProperty, "AttachmentsForCarousel");
            attachmentSlideView.SetBinding(Telerik.XamarinForms.Primitives.RadSlideView.SelectedIndexProperty, new Binding("PositionIndex", BindingMode.TwoWay));
            attachmentSlideView.HorizontalOptions = LayoutOptions.FillAndExpand;
            attachmentSlideView.VerticalOptions = LayoutOptions.FillAndExpand;
            attachmentSlideView.SetValue(Telerik.XamarinForms.Primitives.RadSlideView.ShowButtonsProperty, false);
            attachmentSlideView.SetValue(Telerik.XamarinForms.Primitives.RadSlideView.ShowIndicatorsProperty, false);
            attachmentSlideView.SetValue(Telerik.XamarinForms.Primitives.RadSlideView.IsSwipingEnabledProperty, false);
            attachmentSlideView.Style = (Style)FindResource("ImageSliderViewStyle");

            var attachmentSlideTemplate = new DataTemplate();
            var attachmentSlideLoader = new AttachmentSlideTemplate
            {
                parentValues = new object[]
                {
                    attachmentSlideTemplate, attachmentSlideView, slideGrid, popupGrid, innerFrame,
                    GridInnerLayout, PickerContainer, PickerDailog, mainGrid, this
                },
                root = this
            };
            ((Xamarin.Forms.Internals.IDataTemplate)attachmentSlideTemplate).LoadTemplate = attachmentSlideLoader.LoadDataTemplate;
            attachmentSlideView.SetValue(Telerik.XamarinForms.Primitives.RadSlideView.ItemTemplateProperty, attachmentSlideTemplate);
            slideGrid.Children.Add(attachmentSlideView);

            var swipeLeftButton = new Button();
            Grid.SetColumn(swipeLeftButton, 0);
            swipeLeftButton.SetBinding(VisualElement.IsVisibleProperty, "IsLeftSwipeButtonShow");
            swipeLeftButton.HorizontalOptions = LayoutOptions.StartAndExpand;
            swipeLeftButton.Style = (Style)FindResource("SwipeButtonStyle");
            swipeLeftButton.Text = MaterialIcon.ArrowLeft;
            swipeLeftButton.SetBinding(Button.CommandProperty, "SwipeLeftCommand");
            slideGrid.Children.Add(swipeLeftButton);

            var swipeRightButton = new Button();
            Grid.SetColumn(swipeRightButton, 2);
            swipeRightButton.SetBinding(VisualElement.IsVisibleProperty, "IsRightSwipeButtonShow");
            swipeRightButton.HorizontalOptions = LayoutOptions.EndAndExpand;
            swipeRightButton.Style = (Style)FindResource("SwipeButtonStyle");
            swipeRightButton.Text = MaterialIcon.ArrowRight;
            swipeRightButton.SetBinding(Button.CommandProperty, "SwipeRightCommand");
            slideGrid.Children.Add(swipeRightButton);

            popupGrid.Children.Add(slideGrid);

            var closeIconLabel = new Label { AutomationId = "JobSiteImagesView_Popup_CloseTitle" };
            Grid.SetColumn(closeIconLabel, 2);
            closeIconLabel.Text = MaterialIcon.Close;
            closeIconLabel.Style = (Style)FindResource("HomeIconStyle");
            closeIconLabel.TextColor = (Color)FindResource("DarkGrayColor");
            closeIconLabel.FontSize = (double)FindResource("BigSize");
            closeIconLabel.HeightRequest = 40;
            closeIconLabel.WidthRequest = 40;
            closeIconLabel.VerticalOptions = LayoutOptions.Center;
            closeIconLabel.HorizontalOptions = LayoutOptions.End;
            closeIconLabel.Margin = new Thickness(0);
            popupGrid.Children.Add(closeIconLabel);

            CloseButton = new Button
            {
                AutomationId = "JobSiteImagesView_Popup_CloseButton",
                HeightRequest = 40,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent
            };
            Grid.SetColumn(CloseButton, 2);
            CloseButton.SetBinding(Button.CommandProperty, "ClosePopUpCommand");
            CloseButton.Visual = VisualMarker.Default;
            popupGrid.Children.Add(CloseButton);

            innerFrame.Content = popupGrid;
            GridInnerLayout.Children.Add(innerFrame);
            PickerContainer.Content = GridInnerLayout;
            PickerDailog.Children.Add(PickerContainer);
            mainGrid.Children.Add(PickerDailog);

            SetValue(MainContentProperty, mainGrid);
        }
    }
}
