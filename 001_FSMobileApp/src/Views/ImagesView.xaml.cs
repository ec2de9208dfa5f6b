/*
 * Builds the work-order images page entirely in code and wires it to its view model through
 * bindings. The page declares its own name scope, styles and layout, then hands a navigation bar
 * and a main grid to the WorkOrderBaseView slots. The main grid holds a count header, an add
 * button and a slide view with one slide per entry in TicketAttachments. Each slide shows a
 * three-column list of attachment cards. Card buttons and taps reach the page's view model by
 * binding through the page registered as "ImageView", and each passes its own attachment item as
 * the command parameter.
 */
using FSMobileApp.Models;
using FSMobileApp.ViewModels;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;

using Xamarin.Essentials;


using FFImageLoading.Forms;

using Syncfusion.SfPdfViewer.XForms;


using AutoMapper;

using EvleLio;

using Plugin.Media;
using Plugin.Media.Abstractions;

using System.Net.Http;
using FFImageLoading;
using System;
using Plugin.Multilingual;
using FSMobileApp.Extension;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using System.Collections.ObjectModel;
using System.Linq;
using FFImageLoading.Cache;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagesView : WorkOrderBaseView
    {
        public ImagesView()
        {
            InitializeComponent();
            // The cast expects BindingContext to already be an ImagesViewModel at this point, so
            // it has to come after InitializeComponent, which sets the auto-wire flag.
            var viewmodel = this.BindingContext as ImagesViewModel;
            viewmodel.IsBusy = true;
            MoreButton.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

		/// <summary>
		/// ImageView holds this page and is also registered under that name, so item templates can
		/// find it and bind to its BindingContext.
		/// </summary>
		private ImagesView ImageView;
		private Button AddImage;
		private RadSlideView slideView;

		private static object AppResource(string key)
		{
			return Application.Current.Resources[key];
		}

		/// <summary>
		/// ProvideValue is called with a null service provider, so this only works while
		/// TranslateExtension can resolve a key without one.
		/// </summary>
		private static string Translate(string key)
		{
			return (string)new TranslateExtension { Text = key }.ProvideValue(null);
		}

		/// <summary>
		/// Builds the layout in a fixed order: name scope, page styles, auto-wire flag, navigation
		/// bar, main content. The navigation columns use star sizes 2.4, 5.4 and 2.2, giving shares
		/// of 24%, 54% and 22%. A transparent, empty back button sits over the back label in column
		/// 0 and acts as its tap area. In the main grid, the count header is shown or hidden
		/// through CountToBoolConverter. The add button switches to gray colors when IsEditable
		/// matches "false". The slide view binds its Index two-way, so swipes update the view model
		/// and view-model changes move the slide.
		/// </summary>
		private void InitializeComponent()
		{
			var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
			Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
			nameScope.RegisterName("ImageView", this);
			ImageView = this;

			var resources = new ResourceDictionary();
			Resources = resources;

			var moreButtonStyle = new Style(typeof(Button));
			moreButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = AppResource("ExtraBigSize") });
			moreButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = AppResource("WhiteColor") });
			moreButtonStyle.Setters.Add(new Setter { Property = Button.FontFamilyProperty, Value = AppResource("MaterialIcon") });
			moreButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = AppResource("BlueColor") });
			moreButtonStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 80d });
			moreButtonStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 80d });
			moreButtonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 40 });
			moreButtonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.EndAndExpand });
			moreButtonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.StartAndExpand });
			resources.Add("MoreButtonStyle", moreButtonStyle);

			var actionButtonStyle = new Style(typeof(Button));
			actionButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = AppResource("BigSize") });
			actionButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = AppResource("GrayButtonColor") });
			actionButtonStyle.Setters.Add(new Setter { Property = Button.FontFamilyProperty, Value = AppResource("MaterialIcon") });
			actionButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.WhiteSmoke });
			actionButtonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 2 });
			resources.Add("ActionButtonStyle", actionButtonStyle);

			var labelStyle = new Style(typeof(Label));
			labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = AppResource("LittleSize") });
			labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = AppResource("GrayButtonColor") });
			labelStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
			labelStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
			labelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
			labelStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
			labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
			labelStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
			resources.Add("LabelStyle", labelStyle);

			SetValue(ViewModelLocator.AutoWireViewModelProperty, true);
			NavigationPage.SetHasNavigationBar(this, false);
			Resources = resources;

			// Navigation bar
			var navBarGrid = new Grid();
			navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.4, GridUnitType.Star) });
			navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5.4, GridUnitType.Star) });
			navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.2, GridUnitType.Star) });

			var backStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(0),
				Spacing = 5,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetColumn(backStack, 0);

			var backTitle = new Label
			{
				AutomationId = "ImagesView_BackTitle",
				Text = MaterialIcon.Back,
				Style = (Style)AppResource("HomeIconStyle")
			};
			backStack.Children.Add(backTitle);

			var workOrderDetailsTitle = new Label
			{
				AutomationId = "ImagesView_WorkOrderDetailsTitle",
				Text = Translate("WorkOrderDetails"),
				Style = (Style)AppResource("HomeTextStyle")
			};
			backStack.Children.Add(workOrderDetailsTitle);
			navBarGrid.Children.Add(backStack);

			var backButton = new Button
			{
				AutomationId = "ImagesView_BackButton",
				BackgroundColor = Color.Transparent,
				Text = ""
			};
			Grid.SetColumn(backButton, 0);
			backButton.SetBinding(Button.CommandProperty, new Binding("BackPressed"));
			backButton.Visual = VisualMarker.Default;
			navBarGrid.Children.Add(backButton);

			var titleStack = new StackLayout
			{
				Margin = new Thickness(0, 5),
				Spacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetColumn(titleStack, 1);

			var navTitle = new Label
			{
				AutomationId = "ImagesView_ImagesViewNavTitle",
				Text = Translate("ImagesViewTitle"),
				FontAttributes = FontAttributes.Bold,
				Style = (Style)AppResource("NavTitleLabelStyle")
			};
			Grid.SetColumn(navTitle, 1);
			titleStack.Children.Add(navTitle);

			var navSubTitle = new Label
			{
				AutomationId = "ImagesView_NavSubTitle",
				MaxLines = 2,
				Style = (Style)AppResource("NavSubTitleLabelStyle"),
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			navSubTitle.SetBinding(Label.TextProperty, new Binding("NavSubTitle"));
			titleStack.Children.Add(navSubTitle);
			navBarGrid.Children.Add(titleStack);

			SetValue(WorkOrderBaseView.NavBarContentProperty, navBarGrid);

			// Main content
			var mainGrid = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White
			};
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			var countStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Start
			};
			Grid.SetRow(countStack, 0);
			countStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("AttachmentsCount", converter: (IValueConverter)AppResource("CountToBoolConverter")));

			var imagesTitle = new Label
			{
				AutomationId = "ImagesView_ImagesViewTitle",
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Text = Translate("ImagesViewTitle"),
				FontAttributes = FontAttributes.Bold,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(15, 0, 15, 0),
				TextColor = (Color)AppResource("DarkestGrayColor")
			};
			countStack.Children.Add(imagesTitle);

			var attachmentsCount = new Label
			{
				AutomationId = "ImagesView_AttachmentsCount",
				Margin = new Thickness(0, 0, 15, 0)
			};
			attachmentsCount.SetBinding(Label.TextProperty, new Binding("AttachmentsCount"));
			attachmentsCount.Style = (Style)AppResource("CountLabelStyle");
			attachmentsCount.VerticalOptions = LayoutOptions.Center;
			attachmentsCount.HorizontalOptions = LayoutOptions.FillAndExpand;
			attachmentsCount.FontAttributes = FontAttributes.Bold;
			attachmentsCount.VerticalTextAlignment = TextAlignment.Center;
			attachmentsCount.WidthRequest = 26;
			countStack.Children.Add(attachmentsCount);
			mainGrid.Children.Add(countStack);

			AddImage = new Button
			{
				AutomationId = "ImagesView_AddImagesButton",
				Margin = new Thickness(15, 15, 15, 0),
				Style = moreButtonStyle,
				Text = MaterialIcon.Add
			};
			Grid.SetRow(AddImage, 0);
			AddImage.SetBinding(Button.CommandProperty, new Binding("AddImagesCommand"));
			AddImage.Visual = VisualMarker.Default;

			var notEditableTrigger = new DataTrigger(typeof(Button))
			{
				Binding = new Binding("IsEditable"),
				Value = "false"
			};
			notEditableTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = AppResource("WhiteColor") });
			notEditableTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = AppResource("DarkGrayColor") });
			AddImage.Triggers.Add(notEditableTrigger);
			mainGrid.Children.Add(AddImage);

			slideView = new RadSlideView
			{
				AutomationId = "ImagesView_SlideView"
			};
			AutomationProperties.SetIsInAccessibleTree(slideView, true);
			Grid.SetRow(slideView, 1);
			slideView.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(8, 4, 8, 8));
			slideView.Margin = new Thickness(0, 0, 0, 25);
			slideView.SetBinding(RadSlideView.ItemsSourceProperty, new Binding("TicketAttachments"));
			slideView.SetBinding(RadSlideView.SelectedIndexProperty, new Binding("Index", BindingMode.TwoWay));
			slideView.Style = (Style)AppResource("SlideViewStyle");
			slideView.VerticalOptions = LayoutOptions.FillAndExpand;
			slideView.SetValue(RadSlideView.VerticalContentOptionsProperty, LayoutOptions.FillAndExpand);

			slideView.SetValue(RadSlideView.ItemTemplateProperty, CreateAttachmentFilesTemplate());
			mainGrid.Children.Add(slideView);

			SetValue(WorkOrderBaseView.MainContentProperty, mainGrid);
		}

        /// <summary>
        /// Returns the template for one slide. Each slide holds a RadListView bound to that slide's
        /// AttachmentFiles, laid out as a three-column grid, and every item in it is built by
        /// CreateAttachmentTemplateCell.
        /// </summary>
        private DataTemplate CreateAttachmentFilesTemplate()
        {
            return new DataTemplate(() =>
            {
                var container = new ContentView();

                var listView = new RadListView();
                // The AutomationIndex value fills the format, so index 2 gives
                // "ImagesView_SlideView_AttachmentFiles_2". The same pattern gives every card
                // element a distinct id.
                listView.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_SlideView_AttachmentFiles_{0}"));
                AutomationProperties.SetIsInAccessibleTree(listView, true);
                listView.SetBinding(RadListView.ItemsSourceProperty, new Binding("AttachmentFiles"));
                listView.ItemTemplate = new DataTemplate(CreateAttachmentTemplateCell);

                // Both horizontal and vertical item spacing are 10 on iOS, 5 on Android and 0 on
                // any other platform.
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

        /// <summary>
        /// Looks in the page's own Resources first, so keys such as ActionButtonStyle and
        /// LabelStyle resolve to the styles defined here. Any other key falls back to the
        /// application resources, and a page key with the same name as an application key takes
        /// precedence.
        /// </summary>
        private object FindStaticResource(string key)
        {
            object value;
            if (this.Resources != null && this.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        private ListViewTemplateCell CreateAttachmentTemplateCell()
        {
            // Finds the page through the name registered in InitializeComponent. It serves as the
            // binding source for the edit, delete and expand commands, because the cell's own
            // BindingContext is the attachment item, not the view model.
            object imageView = this.FindByName<object>("ImageView");

            var cell = new ListViewTemplateCell();
            AutomationProperties.SetIsInAccessibleTree(cell, true);

            var stackLayout = new StackLayout
            {
                Padding = new Thickness(5),
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // This replaces the padding from the initializer: 5 on Android and 0 on every other
            // platform.
            stackLayout.Padding = Device.RuntimePlatform == Device.Android ? new Thickness(5) : new Thickness(0);

            var frame = new Frame
            {
                Visual = VisualMarker.Material,
                HasShadow = true,
                Padding = new Thickness(0),
                CornerRadius = 5f,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The 38-unit footer row is taken first, and the rest of the height is split 7.3 to
            // 2.7, which is 73% for the image and 27% for the description.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(7.3, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2.7, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(38) });
            // The footer has a 40-unit edit column, a flexible date column and a 40-unit delete
            // column. The image and the description span all three columns.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            var cachedImageView = new CachedImage { StyleId = "cachedImageView" };
            cachedImageView.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_Image_{0}"));
            Grid.SetRow(cachedImageView, 0);
            Grid.SetColumnSpan(cachedImageView, 3);
            // Online, the image comes from FilePath through ImageFileToImageSourceConverter. If
            // the file cannot be loaded, ErrorPlaceholder shows "notfound.png" instead.
            cachedImageView.SetBinding(CachedImage.SourceProperty, new Binding("FilePath", converter: (IValueConverter)this.FindStaticResource("ImageFileToImageSourceConverter")));
            cachedImageView.BackgroundColor = Color.Transparent;
            cachedImageView.Aspect = Aspect.AspectFill;
            cachedImageView.HeightRequest = 130;
            cachedImageView.IsEnabled = true;
            cachedImageView.ErrorPlaceholder = "notfound.png";
            cachedImageView.CacheType = CacheType.All;

            // When IsOffline matches "true", the trigger replaces the FilePath source with the
            // item's FileStream bytes, converted by ByteToImageSourceConverter.
            var offlineTrigger = new DataTrigger(typeof(CachedImage))
            {
                Binding = new Binding("IsOffline"),
                Value = "true"
            };
            offlineTrigger.Setters.Add(new Setter
            {
                Property = CachedImage.SourceProperty,
                Value = new Binding("FileStream", converter: (IValueConverter)this.FindStaticResource("ByteToImageSourceConverter"))
            });
            cachedImageView.Triggers.Add(offlineTrigger);

            var expandImageTap = new TapGestureRecognizer();
            expandImageTap.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_ExpandImageCommand_{0}"));
            expandImageTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ExpandImageCommand", source: imageView));
            // Binding "." passes the whole attachment item, so ExpandImageCommand knows which
            // image was tapped. The edit and delete buttons pass the item the same way.
            expandImageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            expandImageTap.NumberOfTapsRequired = 1;
            cachedImageView.GestureRecognizers.Add(expandImageTap);
            grid.Children.Add(cachedImageView);

            var descriptionLabel = new Label();
            descriptionLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_Description_{0}"));
            Grid.SetRow(descriptionLabel, 1);
            Grid.SetColumnSpan(descriptionLabel, 3);
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
            descriptionLabel.TextColor = (Color)this.FindStaticResource("DarkestGrayColor");
            descriptionLabel.FontSize = (double)this.FindStaticResource("LittleSize");
            descriptionLabel.Margin = new Thickness(8, 5, 8, 10);
            descriptionLabel.HeightRequest = 42;
            // The description is limited to three lines and a 42-unit height request. Longer text
            // is cut at the end.
            descriptionLabel.MaxLines = 3;
            descriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;
            grid.Children.Add(descriptionLabel);

            var editImage = new Button { StyleId = "editImage" };
            editImage.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_EditImage_{0}"));
            Grid.SetRow(editImage, 2);
            Grid.SetColumn(editImage, 0);
            editImage.Margin = new Thickness(0);
            editImage.Style = (Style)this.FindStaticResource("ActionButtonStyle");
            editImage.Text = MaterialIcon.Edit;
            // EditCommand is looked up on the page's view model through imageView, while its
            // parameter is the card's own item.
            editImage.SetBinding(Button.CommandProperty, new Binding("BindingContext.EditCommand", source: imageView));
            editImage.SetBinding(Button.CommandParameterProperty, new Binding("."));
            editImage.HorizontalOptions = LayoutOptions.Start;
            editImage.WidthRequest = 35;
            editImage.Padding = new Thickness(0);
            editImage.Visual = VisualMarker.Default;
            grid.Children.Add(editImage);

            var createdDateLabel = new Label();
            createdDateLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_CreatedDateString_{0}"));
            Grid.SetRow(createdDateLabel, 2);
            Grid.SetColumn(createdDateLabel, 1);
            createdDateLabel.Style = (Style)this.FindStaticResource("LabelStyle");
            createdDateLabel.SetBinding(Label.TextProperty, new Binding("CreatedDateString"));
            grid.Children.Add(createdDateLabel);

            var deleteImage = new Button { StyleId = "deleteImage" };
            deleteImage.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_DeleteImage_{0}"));
            Grid.SetRow(deleteImage, 2);
            Grid.SetColumn(deleteImage, 2);
            deleteImage.Margin = new Thickness(0);
            deleteImage.Padding = new Thickness(0);
            deleteImage.HorizontalOptions = LayoutOptions.End;
            deleteImage.WidthRequest = 35;
            deleteImage.Style = (Style)this.FindStaticResource("ActionButtonStyle");
            deleteImage.Text = MaterialIcon.Delete;
            // DeleteCommand is resolved the same way as edit, through the page's BindingContext,
            // and receives the attachment item as its parameter.
            deleteImage.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteCommand", source: imageView));
            deleteImage.SetBinding(Button.CommandParameterProperty, new Binding("."));
            deleteImage.Visual = VisualMarker.Default;
            grid.Children.Add(deleteImage);

            frame.Content = grid;
            stackLayout.Children.Add(frame);
            cell.View = stackLayout;
            return cell;
        }
    }
}
