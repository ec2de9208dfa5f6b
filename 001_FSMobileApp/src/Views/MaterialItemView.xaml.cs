/*
 * Builds the material item page entirely in code and binds every part to the auto-wired view
 * model. InitializeComponent assembles a navigation bar, an agreement-detail popup, and a main
 * grid. That grid holds three tab panels, a long-text editor and a service-agreement picker sheet.
 * The picker sheet is also driven from code-behind: the view model sends a "PickerDailog" message
 * carrying a bool, and the page shows or hides the overlay and slides the sheet in or out. The
 * agreement popup, editor and picker content are resized to the page width on each size
 * allocation. Back presses are consumed and handed to the view model.
 */
using FSMobileApp.Helpers;
using FSMobileApp.Models;
using FSMobileApp.Services;
using FSMobileApp.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using FSMobileApp.Extension;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views.Templates;
using EvleLio;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialItemView : BaseView
    {
        public MaterialItemView()
        {
            // Must run first, because it creates AgreementContent, PickerContainer and the other
            // fields that the following lines touch; before that they are still null.
            InitializeComponent();
            // Initial width comes from the device's main display; OnSizeAllocated overwrites it
            // with the laid-out page width once layout happens.
            var display = DeviceDisplay.MainDisplayInfo;
            AgreementContent.WidthRequest = display.Width;
            MessagingCenter.Unsubscribe<MaterialItemViewModel, bool>(this, "PickerDailog");
            // The bool in the message selects direction: true slides the agreement picker in,
            // false slides it out.
            MessagingCenter.Subscribe<MaterialItemViewModel, bool>(this, "PickerDailog", (sender, arg) =>
            {
                PickerDailogVisible(arg);
            });
            // Parks the 290-high sheet 300 units below its bottom-aligned slot, so it starts fully
            // off-screen and the first "show" animation slides it up from there.
            PickerContainer.TranslationY = 300;
        }
        /// <summary>
        /// Shows or hides the picker sheet with a 300 ms vertical slide between offset 300 (hidden)
        /// and 0 (resting).
        /// </summary>
        private void PickerDailogVisible(bool flag)
        {

            if (flag)
            {
                // Elements are made visible before the slide starts; otherwise the upward
                // animation would run on an invisible frame and nothing would be seen.
                VisiblePickerElement(flag);
                PickerContainer.TranslateTo(0, 0, 300, Easing.SinIn);
            }
            else
            {
                // TranslateTo is not awaited, so the next line hides the elements as soon as the
                // slide-out begins rather than after it ends; the frame is left at offset 300,
                // ready for the next slide-in.
                PickerContainer.TranslateTo(0, 300, 300, Easing.SinOut);
                VisiblePickerElement(flag);
            }
        }
        /// <summary>
        /// Toggles the dialog grid, the dimming overlay, the tap-to-close area and the sheet
        /// together, so they never get out of step with each other.
        /// </summary>
        private void VisiblePickerElement(bool flag)
        {
            PickerDailog.IsVisible = flag;
            PickerOverlay.IsVisible = flag;
            PickerOverlayClose.IsVisible = flag;
            PickerContainer.IsVisible = flag;
        }
        /// <summary>
        /// Runs on every layout pass, including rotation, so the popup, editor and picker content
        /// track the current page width instead of the width set at construction.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            AgreementDetail.ChangeWidth = width;
            LongTextPopup.ChangeWidth = width;
            AgreementContent.WidthRequest = width;
        }

        /// <summary>
        /// Returning true consumes the hardware back press; the navigation itself is left to the
        /// view model. The returned task is not awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            BackToWorkOrder();
            return true;
        }

        // Go back to Work Order
        public async Task BackToWorkOrder()
        {
            // If the binding context is not a MaterialItemViewModel (for example before
            // auto-wiring has set it), nothing happens.
            var vm = this.BindingContext as MaterialItemViewModel;
            if (vm != null)
            {
                await vm.BackToHomePressed();
            }
        }

        /// <summary>
        /// All of these are assigned while InitializeComponent runs and are then reused by the
        /// constructor, PickerDailogVisible and OnSizeAllocated.
        /// </summary>
        private MaterialItemView MaterialItemParentView;
        private AgreementDetailPopup AgreementDetail;
        private LongTextEditor LongTextPopup;
        private BoxView PickerOverlay;
        private Grid PickerDailog;
        private BoxView PickerOverlayClose;
        private Frame PickerContainer;
        private Grid AgreementContent;

		/// <summary>
		/// Reads only application-level resources. A missing key makes the ResourceDictionary
		/// indexer throw, and a value of the wrong type makes the cast throw InvalidCastException.
		/// </summary>
		private static T GetStaticResource<T>(string key)
		{
			return (T)Application.Current.Resources[key];
		}

		/// <summary>
		/// Resolves a localization key through the same markup extension that XAML would use.
		/// ProvideValue is given no service provider, and its result is cast to string.
		/// </summary>
		private static string Translate(string key)
		{
			return (string)new TranslateExtension { Text = key }.ProvideValue(null);
		}

		/// <summary>
		/// The command path is bound relative to the BindingContext that the tapped element
		/// inherits, so "BackCommand" resolves on the page's view model.
		/// </summary>
		private static TapGestureRecognizer CreateTapCommand(string automationId, string commandPath, bool singleTap)
		{
			var tap = new TapGestureRecognizer { AutomationId = automationId };
			tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath));
			// When singleTap is false the recognizer keeps its default tap count.
			if (singleTap)
			{
				tap.NumberOfTapsRequired = 1;
			}
			return tap;
		}

		/// <summary>
		/// The name scope registration lets the item template find this page by the name
		/// "MaterialItemParentView". The local style dictionary replaces Resources, and the
		/// non-generic GetStaticResource looks there first. The three SetValue calls hand the built
		/// parts to BaseView and to the Telerik popup attachment.
		/// </summary>
		private void InitializeComponent()
		{
			var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
			Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
			nameScope.RegisterName("MaterialItemParentView", this);
			MaterialItemParentView = this;

			var actionLabelStyle = new Style(typeof(Label));
			actionLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = GetStaticResource<object>("MidMediumSize") });
			actionLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetStaticResource<object>("WhiteColor") });
			actionLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
			actionLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
			var resources = new ResourceDictionary();
			resources.Add("ActionLabelStyle", actionLabelStyle);
			Resources = resources;

			SetValue(ViewModelLocator.AutoWireViewModelProperty, true);
			NavigationPage.SetHasNavigationBar(this, false);

			SetValue(BaseView.NavBarContentProperty, CreateNavBar());
			SetValue(RadPopup.PopupProperty, CreateAgreementDetailPopup());
			SetValue(BaseView.MainContentProperty, CreateMainContent());
		}

		/// <summary>
		/// The star widths 2:6:2 split the bar 20% / 60% / 20%: Cancel on the left, item number and
		/// subtitle in the middle, and an empty title label followed by Done on the right.
		/// </summary>
		private Grid CreateNavBar()
		{
			var navBar = new Grid
			{
				RowSpacing = 0d,
				ColumnSpacing = 0d,
				Padding = new Thickness(0d)
			};
			navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
			navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

			var cancelLabel = new Label
			{
				AutomationId = "MaterialItemView_CancelNavTitle",
				Text = Translate("CancelNavTitle"),
				HorizontalOptions = LayoutOptions.Start,
				Style = GetStaticResource<Style>("NavTitleLabelStyle"),
				TextDecorations = TextDecorations.Underline,
				HorizontalTextAlignment = TextAlignment.Start
			};
			// Tapping Cancel runs the view model's BackCommand, which is separate from the
			// hardware back path in OnBackButtonPressed.
			Grid.SetColumn(cancelLabel, 0);
			cancelLabel.GestureRecognizers.Add(CreateTapCommand("MaterialItemView_BackCommand", "BackCommand", true));
			navBar.Children.Add(cancelLabel);

			var actionsLayout = new StackLayout
			{
				Spacing = 0d,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetColumn(actionsLayout, 2);

			var navTitleLabel = new Label
			{
				AutomationId = "MaterialItemView_NavTitle",
				Text = "",
				Style = GetStaticResource<Style>("NavTitleLabelStyle"),
				TextDecorations = TextDecorations.Underline,
				HorizontalTextAlignment = TextAlignment.End,
				HorizontalOptions = LayoutOptions.End
			};
			actionsLayout.Children.Add(navTitleLabel);

			var doneLabel = new Label
			{
				AutomationId = "MaterialItemView_DoneTitle",
				Text = Translate("DoneLowerTitle"),
				Style = GetStaticResource<Style>("NavTitleLabelStyle"),
				TextDecorations = TextDecorations.Underline,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			doneLabel.GestureRecognizers.Add(CreateTapCommand("MaterialItemView_DoneCommand", "DoneCommand", true));
			actionsLayout.Children.Add(doneLabel);
			navBar.Children.Add(actionsLayout);

			var titleLayout = new StackLayout
			{
				Spacing = 0d,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetColumn(titleLayout, 1);

			var itemNumberLabel = new Label { AutomationId = "MaterialItemView_ItemNumber" };
			// For example, ItemNumber 4711 shows as "Item No. 4711"; one line with tail truncation
			// keeps long numbers inside the 60% column.
			itemNumberLabel.SetBinding(Label.TextProperty, new Binding("WorkTicketItemDetail.ItemNumber", stringFormat: "Item No. {0}"));
			itemNumberLabel.Style = GetStaticResource<Style>("NavTitleLabelStyle");
			itemNumberLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
			itemNumberLabel.MaxLines = 1;
			itemNumberLabel.LineBreakMode = LineBreakMode.TailTruncation;
			titleLayout.Children.Add(itemNumberLabel);

			var itemDetailsLabel = new Label
			{
				AutomationId = "MaterialItemView_ItemDetails",
				Text = Translate("ItemDetails"),
				Style = GetStaticResource<Style>("NavSubTitleLabelStyle"),
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			titleLayout.Children.Add(itemDetailsLabel);
			navBar.Children.Add(titleLayout);

			return navBar;
		}

		/// <summary>
		/// The popup, and the AgreementDetailPopup inside it, both bind two-way to ItemDetailPopup.
		/// Closing from either side therefore writes false back to the view model and keeps the two
		/// in step.
		/// </summary>
		private RadPopup CreateAgreementDetailPopup()
		{
			var popup = new RadPopup
			{
				IsModal = true,
				OutsideBackgroundColor = new Color(0d, 0d, 0d, 0.43529412150382996),
				AnimationType = PopupAnimationType.Zoom,
				Placement = PlacementMode.Center
			};
			popup.SetBinding(PopupBase.IsOpenProperty, new Binding("ItemDetailPopup", BindingMode.TwoWay));

			var border = new RadBorder
			{
				CornerRadius = new Thickness(0d),
				BackgroundColor = Color.Transparent
			};

			AgreementDetail = new AgreementDetailPopup { AutomationId = "MaterialItemView_AgreementDetailPopup" };
			// The title is a fixed string, not passed through Translate.
			AgreementDetail.SetValue(AgreementDetailPopup.TitleProperty, "Agreement Details");
			AgreementDetail.SetBinding(AgreementDetailPopup.ModelProperty, new Binding("ServiceAgreementModel"));
			AgreementDetail.SetValue(AgreementDetailPopup.IsShowingSavingProperty, false);
			AgreementDetail.SetBinding(AgreementDetailPopup.IsOpenProperty, new Binding("ItemDetailPopup", BindingMode.TwoWay));
			AgreementDetail.SetBinding(VisualElement.IsVisibleProperty, new Binding("ItemDetailPopup", BindingMode.TwoWay));

			border.Content = AgreementDetail;
			popup.Content = border;
			return popup;
		}

		/// <summary>
		/// Row 0 (Auto) holds the tab buttons and row 1 (Star) holds the panels. Children added
		/// later draw on top, so the stacking order from bottom to top is: panels, long-text
		/// editor, grey overlay, picker dialog.
		/// </summary>
		private Grid CreateMainContent()
		{
			var mainGrid = new Grid
			{
				Padding = new Thickness(0d),
				RowSpacing = 10d
			};
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			var tabsLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Padding = new Thickness(0d, 10d, 0d, 0d),
				Spacing = 5d
			};

			var itemDetailsButton = new RadButton
			{
				AutomationId = "MaterialItemView_ItemDetailsButton",
				Text = Translate("ItemDetails")
			};
			// Each tab's style and command come from the view model, so it decides which button
			// looks selected and which panel's Show* flag is set.
			itemDetailsButton.SetBinding(VisualElement.StyleProperty, new Binding("ItemDetailStyle"));
			itemDetailsButton.SetBinding(Button.CommandProperty, new Binding("ItemDetailsCommand"));
			tabsLayout.Children.Add(itemDetailsButton);

			var inventoryButton = new RadButton
			{
				AutomationId = "MaterialItemView_InventoryButton",
				Text = Translate("Inventory")
			};
			inventoryButton.SetBinding(VisualElement.StyleProperty, new Binding("AdvanceDetailStyle"));
			inventoryButton.SetBinding(Button.CommandProperty, new Binding("AdvanceDetailsCommand"));
			tabsLayout.Children.Add(inventoryButton);

			var equipmentsButton = new RadButton
			{
				AutomationId = "MaterialItemView_EquipmentsButton",
				Text = Translate("Equipments")
			};
			equipmentsButton.SetBinding(VisualElement.StyleProperty, new Binding("EquipmentStyle"));
			equipmentsButton.SetBinding(Button.CommandProperty, new Binding("ShowEquipmentCommand"));
			// The Equipments tab appears only when IsNavigateFromWorkOrder is true; otherwise only
			// two tabs are shown.
			equipmentsButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNavigateFromWorkOrder"));
			tabsLayout.Children.Add(equipmentsButton);
			mainGrid.Children.Add(tabsLayout);

			// All three panels share row 1 and are shown or hidden only through their bound Show*
			// flags.
			var itemDetailsContent = new ContentView();
			Grid.SetRow(itemDetailsContent, 1);
			itemDetailsContent.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowItemDetails"));
			var itemDetailsView = new MaterialItemDetailsView { AutomationId = "MaterialItemView_MaterialItemDetailsView" };
			itemDetailsView.SetBinding(MaterialItemDetailsView.ImageTapCommandProperty, new Binding("SelectImageCommand"));
			itemDetailsContent.Content = itemDetailsView;
			mainGrid.Children.Add(itemDetailsContent);

			var inventoryContent = new ContentView();
			Grid.SetRow(inventoryContent, 1);
			inventoryContent.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowAdvanceDetails"));
			inventoryContent.Content = new MaterialInventoryView { AutomationId = "MaterialItemView_MaterialInventoryView" };
			mainGrid.Children.Add(inventoryContent);

			var equipmentContent = new ContentView();
			Grid.SetRow(equipmentContent, 1);
			equipmentContent.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowEquipments"));
			equipmentContent.Content = new ItemEquipmentView { AutomationId = "MaterialItemView_ItemEquipmentView" };
			mainGrid.Children.Add(equipmentContent);

			LongTextPopup = new LongTextEditor { AutomationId = "MaterialItemView_LongTextEditor" };
			// Spans both rows so the editor overlays the tabs as well as the panel area when it is
			// open.
			Grid.SetRowSpan(LongTextPopup, 2);
			LongTextPopup.SetBinding(LongTextEditor.TitleProperty, new Binding("PopupTitle"));
			LongTextPopup.SetBinding(LongTextEditor.TextProperty, new Binding("PopupLongText"));
			LongTextPopup.SetBinding(LongTextEditor.EditableProperty, new Binding("IsPopupEditable"));
			// Two-way bindings let the editor close itself and report false back to EditTextPopup.
			LongTextPopup.SetBinding(LongTextEditor.IsOpenProperty, new Binding("EditTextPopup", BindingMode.TwoWay));
			LongTextPopup.SetBinding(VisualElement.IsVisibleProperty, new Binding("EditTextPopup", BindingMode.TwoWay));
			mainGrid.Children.Add(LongTextPopup);

			// Starts hidden and is toggled only through VisiblePickerElement together with the
			// sheet; it dims the whole page at 50% opacity.
			PickerOverlay = new BoxView
			{
				AutomationId = "MaterialItemView_PickerOverlay",
				IsVisible = false,
				Opacity = 0.5,
				BackgroundColor = GetStaticResource<Color>("GrayColor"),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRowSpan(PickerOverlay, 2);
			mainGrid.Children.Add(PickerOverlay);

			mainGrid.Children.Add(CreatePickerDialog());

			return mainGrid;
		}

		/// <summary>
		/// Builds the bottom sheet that lists service agreements. Its root grid's visibility is
		/// bound to IsAgreementPopup and is also set directly by VisiblePickerElement.
		/// </summary>
		private Grid CreatePickerDialog()
		{
			PickerDailog = new Grid
			{
				Padding = new Thickness(0d),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			PickerDailog.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAgreementPopup"));
			Grid.SetRowSpan(PickerDailog, 2);

			// A transparent, full-height tap target underneath the sheet: tapping anywhere outside
			// the sheet runs CloseSAPopupCommand.
			PickerOverlayClose = new BoxView
			{
				AutomationId = "MaterialItemView_PickerOverlayClose",
				IsVisible = false,
				Opacity = 0.5,
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			PickerOverlayClose.GestureRecognizers.Add(CreateTapCommand("MaterialItemView_PickerOverlay_CloseSAPopupCommand", "CloseSAPopupCommand", false));
			PickerDailog.Children.Add(PickerOverlayClose);

			// Bottom-aligned with height 290. Its TranslationY (set in the constructor and
			// animated in PickerDailogVisible) is what moves it on and off screen.
			PickerContainer = new Frame
			{
				IsVisible = false,
				Padding = new Thickness(0d),
				BackgroundColor = GetStaticResource<Color>("WhiteColor"),
				VerticalOptions = LayoutOptions.End,
				Visual = VisualMarker.Material,
				HeightRequest = 290d
			};

			// The rows are title (Auto), scrolling list (Star) and a fixed 15-unit bottom gap, all
			// inside 240 of the frame's 290 height.
			AgreementContent = new Grid
			{
				RowSpacing = 0d,
				ColumnSpacing = 0d,
				HeightRequest = 240d,
				Padding = new Thickness(0d, 10d, 0d, 0d)
			};
			Grid.SetRow(AgreementContent, 1);
			AgreementContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			AgreementContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			AgreementContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });

			var agreementTitleLabel = new Label
			{
				AutomationId = "MaterialItemView_ServiceAgreementTitle",
				Margin = new Thickness(10d),
				Text = Translate("ServiceAgreementTitle"),
				FontAttributes = FontAttributes.Bold,
				FontSize = GetStaticResource<double>("BigSize"),
				TextColor = GetStaticResource<Color>("DarkestGrayColor"),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start
			};
			Grid.SetRow(agreementTitleLabel, 0);
			AgreementContent.Children.Add(agreementTitleLabel);

			var closeLabel = new Label
			{
				AutomationId = "MaterialItemView_CloseButton",
				Style = GetStaticResource<Style>("CloseButtonStyle"),
				Text = MaterialIcon.Close,
				TextColor = GetStaticResource<Color>("DarkGrayColor"),
				FontSize = GetStaticResource<double>("MaterialIconSize"),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.End,
				Margin = new Thickness(0d, 0d, 20d, 0d),
				HeightRequest = 50d,
				WidthRequest = 50d
			};
			Grid.SetRow(closeLabel, 0);
			Grid.SetColumn(closeLabel, 2);
			// Offers the same close command as the tap-outside area, so both ways of dismissing go
			// through the view model.
			closeLabel.GestureRecognizers.Add(CreateTapCommand("MaterialItemView_CloseButton_CloseSAPopupCommand", "CloseSAPopupCommand", true));
			AgreementContent.Children.Add(closeLabel);

			var agreementScroll = new ScrollView { HorizontalScrollBarVisibility = ScrollBarVisibility.Never };
			Grid.SetRow(agreementScroll, 1);
			Grid.SetColumnSpan(agreementScroll, 3);

			var agreementListGrid = new Grid
			{
				RowSpacing = 0d,
				ColumnSpacing = 0d
			};
			agreementListGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			agreementListGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var headerGrid = new Grid
			{
				RowSpacing = 0d,
				Padding = new Thickness(10d),
				BackgroundColor = GetStaticResource<Color>("MenuBackgroundColor")
			};
			Grid.SetRow(headerGrid, 0);
			headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
			// The header's 6:1:3 star columns (60% / 10% / 30%) match the item template's columns,
			// so the name, % and price headings line up with each row.
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

			var nameHeader = new Label
			{
				AutomationId = "MaterialItemView_NameTitle",
				Text = Translate("NameTitle"),
				VerticalTextAlignment = TextAlignment.Center,
				Style = GetStaticResource<Style>("ExpandTabHeaderStyle")
			};
			headerGrid.Children.Add(nameHeader);

			var percentageHeader = new Label
			{
				AutomationId = "MaterialItemView_PercentageTitle",
				Text = "%",
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Style = GetStaticResource<Style>("ExpandTabHeaderStyle")
			};
			Grid.SetColumn(percentageHeader, 1);
			headerGrid.Children.Add(percentageHeader);

			var sellingPriceHeader = new Label
			{
				AutomationId = "MaterialItemView_SellingPriceStaticLabel",
				Text = Translate("SellingPriceStaticLabel"),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Style = GetStaticResource<Style>("ExpandTabHeaderStyle")
			};
			Grid.SetColumn(sellingPriceHeader, 2);
			headerGrid.Children.Add(sellingPriceHeader);
			agreementListGrid.Children.Add(headerGrid);

			var agreementsLayout = new StackLayout
			{
				AutomationId = "MaterialItemView_ServiceAgreements",
				Orientation = StackOrientation.Vertical
			};
			AutomationProperties.SetIsInAccessibleTree(agreementsLayout, true);
			Grid.SetRow(agreementsLayout, 2);
			// One entry per item in ServiceAgreements, each built by CreateMaterialItemTemplate. An empty or
			// null source leaves only the header visible.
			agreementsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ServiceAgreements"));
			BindableLayout.SetItemTemplate(agreementsLayout, CreateMaterialItemTemplate());
			agreementListGrid.Children.Add(agreementsLayout);

			agreementScroll.Content = agreementListGrid;
			AgreementContent.Children.Add(agreementScroll);
			PickerContainer.Content = AgreementContent;
			PickerDailog.Children.Add(PickerContainer);

			return PickerDailog;
		}

        /// <summary>
        /// Each created row gets an agreement item as its BindingContext. Row bindings such as
        /// AgreementID, Discount and SellingPrice therefore read from that item, not from the
        /// page's view model.
        /// </summary>
        private DataTemplate CreateMaterialItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { Padding = new Thickness(10d) };
                grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BGColor"));
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

                var agreementLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = (Style)GetStaticResource("OtherLocListRowStyle"),
                    TextColor = (Color)GetStaticResource("BlueColor"),
                    TextDecorations = TextDecorations.Underline
                };
                // AutomationIndex gives each row distinct automation ids; for example, index 3
                // yields "MaterialItemView_AgreementID_3".
                agreementLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "MaterialItemView_AgreementID_{0}"));
                agreementLabel.SetBinding(Label.TextProperty, new Binding("AgreementID"));

                var agreementTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                agreementTap.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "MaterialItemView_AgreementHandShakeItemCommand_{0}"));
                // Inside the template the item is the binding context, so the command is looked up
                // on the page's own BindingContext. The page is found by the name registered in
                // InitializeComponent.
                agreementTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AgreementHandShakeItemCommand", source: this.FindByName<Element>("MaterialItemParentView")));
                // The "." path passes the tapped agreement item itself as the command parameter.
                agreementTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                agreementLabel.GestureRecognizers.Add(agreementTap);
                grid.Children.Add(agreementLabel);

                var discountLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = (Style)GetStaticResource("OtherLocListRowStyle")
                };
                discountLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "MaterialItemView_DiscountVal_{0}"));
                // For example, a Discount of 15 shows as "15%".
                discountLabel.SetBinding(Label.TextProperty, new Binding("Discount", stringFormat: "{0}%"));
                Grid.SetColumn(discountLabel, 1);
                grid.Children.Add(discountLabel);

                var sellingPriceLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = (Style)GetStaticResource("OtherLocListRowStyle")
                };
                sellingPriceLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "MaterialItemView_SellingPriceValue_{0}"));
                // "C" formats the price as currency in the current culture; 12.5 shows as "$12.50"
                // under en-US.
                sellingPriceLabel.SetBinding(Label.TextProperty, new Binding("SellingPrice", stringFormat: "{0:C}"));
                Grid.SetColumn(sellingPriceLabel, 2);
                grid.Children.Add(sellingPriceLabel);

                return grid;
            });
        }

        /// <summary>
        /// Checks the page's own Resources first (which hold ActionLabelStyle) and then falls back
        /// to the application resources; a key found in neither makes the application dictionary's
        /// indexer throw.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
