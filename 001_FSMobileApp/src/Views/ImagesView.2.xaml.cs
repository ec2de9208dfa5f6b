using System;
using Xamarin.Forms;
using FSMobileApp.Models.DataModels;
using Xamarin.Forms.Xaml;
using Plugin.Multilingual;
using FSMobileApp.Extension;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.Primitives;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagesView : WorkOrderBaseView
	{
		/// <summary>
		/// Builds the whole view in code; InitializeComponent here is the private method below, not
		/// XAML-generated.
		/// </summary>
		public ImagesView ()
		{
			InitializeComponent ();
		}

		private static object AppResource(string key)
		{
			return Application.Current.Resources[key];
		}

		private static string Translate(string key)
		{
			return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
		}

		/// <summary>
		/// Page styles must be added to Resources before controls that reference them are created.
		/// </summary>
		private void InitializeComponent()
		{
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
			slideView.SetValue(Layout.PaddingProperty, new Thickness(8, 4, 8, 8));
			slideView.Margin = new Thickness(0, 0, 0, 25);
			slideView.SetBinding(RadSlideView.ItemsSourceProperty, new Binding("TicketAttachments"));
			slideView.SetBinding(RadSlideView.SelectedIndexProperty, new Binding("Index", BindingMode.TwoWay));
			slideView.Style = (Style)AppResource("SlideViewStyle");
			slideView.VerticalOptions = LayoutOptions.FillAndExpand;
			slideView.SetValue(RadSlideView.VerticalContentOptionsProperty, LayoutOptions.FillAndExpand);

			var slideTemplateLoader = new SlideTemplateLoader();
			slideTemplateLoader.root = this;
			slideView.SetValue(RadSlideView.ItemTemplateProperty, new DataTemplate(slideTemplateLoader.LoadDataTemplate));
			mainGrid.Children.Add(slideView);

			SetValue(WorkOrderBaseView.MainContentProperty, mainGrid);
		}
	}
}
