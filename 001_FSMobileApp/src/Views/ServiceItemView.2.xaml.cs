using FSMobileApp.Extension;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FSMobileApp.Views.Templates;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceItemView : BaseView
    {
        private ServiceItemView ServiceItemParentView;
        private AgreementDetailPopup AgreementDetail;
        private LongTextEditor LongTextPopup;
        private BoxView PickerOverlay;
        private Grid PickerDailog;
        private BoxView PickerOverlayClose;
        private Frame PickerContainer;
        private Grid AgreementContent;

        public ServiceItemView()
        {
            InitializeComponent();
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// Looks in the page's own resources first, then the application's. A missing key or a
        /// value of another type throws here, not later at binding time.
        /// </summary>
        private T GetResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds the whole view in code. Bindings resolve against the auto-wired view model, so
        /// every path string must match its property names.
        /// </summary>
        private void InitializeComponent()
        {
            ServiceItemParentView = this;

            var actionLabelStyle = new Style(typeof(Label));
            actionLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = GetResource<object>("MidMediumSize") });
            actionLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetResource<object>("WhiteColor") });
            actionLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            actionLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            Resources = new ResourceDictionary();
            Resources.Add("ActionLabelStyle", actionLabelStyle);

            SetValue(ViewModelLocator.AutoWireViewModelProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            // Navigation bar
            var navBar = new Grid { RowSpacing = 0, ColumnSpacing = 0, Padding = new Thickness(0) };
            navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            var cancelLabel = new Label
            {
                AutomationId = "ServiceItemView_CancelNavTitle",
                Text = Translate("CancelNavTitle"),
                HorizontalOptions = LayoutOptions.Start,
                Style = GetResource<Style>("NavTitleLabelStyle"),
                TextDecorations = TextDecorations.Underline,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(cancelLabel, 0);
            var backTap = new TapGestureRecognizer { AutomationId = "ServiceItemView_BackCommand", NumberOfTapsRequired = 1 };
            backTap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");
            cancelLabel.GestureRecognizers.Add(backTap);
            navBar.Children.Add(cancelLabel);

            var doneStack = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(doneStack, 2);

            var navTitleLabel = new Label
            {
                AutomationId = "ServiceItemView_NavTitle",
                Text = "",
                Style = GetResource<Style>("NavTitleLabelStyle"),
                TextDecorations = TextDecorations.Underline,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            doneStack.Children.Add(navTitleLabel);

            var doneLabel = new Label
            {
                AutomationId = "ServiceItemView_DoneTitle",
                Text = Translate("DoneLowerTitle"),
                Style = GetResource<Style>("NavTitleLabelStyle"),
                TextDecorations = TextDecorations.Underline,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            var doneTap = new TapGestureRecognizer { AutomationId = "ServiceItemView_DoneCommand", NumberOfTapsRequired = 1 };
            doneTap.SetBinding(TapGestureRecognizer.CommandProperty, "DoneCommand");
            doneLabel.GestureRecognizers.Add(doneTap);
            doneStack.Children.Add(doneLabel);
            navBar.Children.Add(doneStack);

            var titleStack = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(titleStack, 1);

            var itemNumberLabel = new Label
            {
                AutomationId = "ServiceItemView_ItemNumber",
                Style = GetResource<Style>("NavTitleLabelStyle"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            itemNumberLabel.SetBinding(Label.TextProperty, "WorkTicketItemDetail.ItemNumber", stringFormat: "Item No. {0}");
            titleStack.Children.Add(itemNumberLabel);

            var itemDetailsLabel = new Label
            {
                AutomationId = "ServiceItemView_ItemDetails",
                Text = Translate("ItemDetails"),
                Style = GetResource<Style>("NavSubTitleLabelStyle"),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            titleStack.Children.Add(itemDetailsLabel);
            navBar.Children.Add(titleStack);

            SetValue(NavBarContentProperty, navBar);

            // Agreement detail popup
            var popup = new RadPopup();
            popup.SetValue(PopupBase.IsModalProperty, true);
            popup.SetBinding(PopupBase.IsOpenProperty, "ItemDetailPopup", BindingMode.TwoWay);
            popup.SetValue(PopupBase.OutsideBackgroundColorProperty, Color.FromRgba(0, 0, 0, 111));
            popup.SetValue(PopupBase.AnimationTypeProperty, PopupAnimationType.Zoom);
            popup.SetValue(PopupBase.PlacementProperty, PlacementMode.Center);

            var popupBorder = new RadBorder { BackgroundColor = Color.Transparent };
            popupBorder.SetValue(RadBorder.CornerRadiusProperty, new Thickness(0));

            AgreementDetail = new AgreementDetailPopup { AutomationId = "ServiceItemView_AgreementDetailPopUp" };
            AgreementDetail.SetValue(AgreementDetailPopup.TitleProperty, "Agreement Details");
            AgreementDetail.SetBinding(AgreementDetailPopup.ModelProperty, "ServiceAgreementModel");
            AgreementDetail.SetValue(AgreementDetailPopup.IsShowingSavingProperty, false);
            AgreementDetail.SetBinding(AgreementDetailPopup.IsOpenProperty, "ItemDetailPopup", BindingMode.TwoWay);
            AgreementDetail.SetBinding(VisualElement.IsVisibleProperty, "ItemDetailPopup", BindingMode.TwoWay);
            popupBorder.Content = AgreementDetail;
            popup.SetValue(PopupBase.ContentProperty, popupBorder);
            SetValue(RadPopup.PopupProperty, popup);

            // Main content
            var mainGrid = new Grid { Padding = new Thickness(0), RowSpacing = 10 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var tabStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0, 10, 0, 0),
                Spacing = 5
            };

            var itemDetailsButton = new RadButton
            {
                AutomationId = "ServiceItemView_ItemDetailsButton",
                Text = Translate("ItemDetails")
            };
            itemDetailsButton.SetBinding(VisualElement.StyleProperty, "ItemDetailStyle");
            itemDetailsButton.SetBinding(Button.CommandProperty, "ItemDetailsCommand");
            tabStack.Children.Add(itemDetailsButton);

            var inventoryButton = new RadButton
            {
                AutomationId = "ServiceItemView_InventoryButton",
                Text = Translate("Inventory")
            };
            inventoryButton.SetBinding(VisualElement.StyleProperty, "AdvanceDetailStyle");
            inventoryButton.SetBinding(Button.CommandProperty, "AdvanceDetailsCommand");
            tabStack.Children.Add(inventoryButton);

            var equipmentsButton = new RadButton
            {
                AutomationId = "ServiceItemView_EquipmentsButton",
                Text = Translate("Equipments")
            };
            equipmentsButton.SetBinding(VisualElement.StyleProperty, "EquipmentStyle");
            equipmentsButton.SetBinding(Button.CommandProperty, "ShowEquipmentCommand");
            equipmentsButton.SetBinding(VisualElement.IsVisibleProperty, "IsNavigateFromWorkOrder");
            tabStack.Children.Add(equipmentsButton);
            mainGrid.Children.Add(tabStack);

            var detailContent = new ContentView();
            Grid.SetRow(detailContent, 1);
            detailContent.SetBinding(VisualElement.IsVisibleProperty, "ShowItemDetails");
            var serviceItemDetailView = new ServiceItemDetailView { AutomationId = "ServiceItemView_ServiceItemDetailView" };
            serviceItemDetailView.SetBinding(ServiceItemDetailView.ImageTapCommandProperty, "SelectImageCommand");
            detailContent.Content = serviceItemDetailView;
            mainGrid.Children.Add(detailContent);

            var inventoryContent = new ContentView();
            Grid.SetRow(inventoryContent, 1);
            inventoryContent.SetBinding(VisualElement.IsVisibleProperty, "ShowAdvanceDetails");
            inventoryContent.Content = new InventoryView { AutomationId = "ServiceItemView_InventoryView" };
            mainGrid.Children.Add(inventoryContent);

            var equipmentContent = new ContentView();
            Grid.SetRow(equipmentContent, 1);
            equipmentContent.SetBinding(VisualElement.IsVisibleProperty, "ShowEquipments");
            equipmentContent.Content = new ItemEquipmentView { AutomationId = "ServiceItemView_ItemEquipmentView" };
            mainGrid.Children.Add(equipmentContent);

            LongTextPopup = new LongTextEditor { AutomationId = "ServiceItemView_LongTextPopup" };
            Grid.SetRowSpan(LongTextPopup, 2);
            LongTextPopup.SetBinding(LongTextEditor.TitleProperty, "PopupTitle");
            LongTextPopup.SetBinding(LongTextEditor.TextProperty, "PopupLongText");
            LongTextPopup.SetBinding(LongTextEditor.EditableProperty, "IsPopupEditable");
            LongTextPopup.SetBinding(LongTextEditor.IsOpenProperty, "EditTextPopup", BindingMode.TwoWay);
            LongTextPopup.SetBinding(VisualElement.IsVisibleProperty, "EditTextPopup", BindingMode.TwoWay);
            mainGrid.Children.Add(LongTextPopup);

            PickerOverlay = new BoxView
            {
                AutomationId = "ServiceItemView_PickerOverlayBox",
                IsVisible = false,
                Opacity = 0.5,
                BackgroundColor = GetResource<Color>("GrayColor"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRowSpan(PickerOverlay, 2);
            mainGrid.Children.Add(PickerOverlay);

            // Service agreement picker
            PickerDailog = new Grid
            {
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            PickerDailog.SetBinding(VisualElement.IsVisibleProperty, "IsAgreementPopup");
            Grid.SetRowSpan(PickerDailog, 2);

            PickerOverlayClose = new BoxView
            {
                AutomationId = "ServiceItemView_PickerOverlayCloseBox",
                IsVisible = false,
                Opacity = 0.5,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var overlayCloseTap = new TapGestureRecognizer { AutomationId = "ServiceItemView_CloseSAPopupCommand" };
            overlayCloseTap.SetBinding(TapGestureRecognizer.CommandProperty, "CloseSAPopupCommand");
            PickerOverlayClose.GestureRecognizers.Add(overlayCloseTap);
            PickerDailog.Children.Add(PickerOverlayClose);

            PickerContainer = new Frame
            {
                IsVisible = false,
                Padding = new Thickness(0),
                BackgroundColor = GetResource<Color>("WhiteColor"),
                VerticalOptions = LayoutOptions.End,
                Visual = VisualMarker.Material,
                HeightRequest = 290
            };

            AgreementContent = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                HeightRequest = 240,
                Padding = new Thickness(0, 10, 0, 0)
            };
            Grid.SetRow(AgreementContent, 1);
            AgreementContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            AgreementContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            AgreementContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });

            var agreementTitleLabel = new Label
            {
                AutomationId = "ServiceItemView_ServiceAgreementTitle",
                Margin = new Thickness(10),
                Text = Translate("ServiceAgreementTitle"),
                FontAttributes = FontAttributes.Bold,
                FontSize = GetResource<double>("BigSize"),
                TextColor = GetResource<Color>("DarkestGrayColor"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetRow(agreementTitleLabel, 0);
            AgreementContent.Children.Add(agreementTitleLabel);

            var closeIconLabel = new Label
            {
                AutomationId = "ServiceItemView_CloseIcon",
                Style = GetResource<Style>("CloseButtonStyle"),
                Text = MaterialIcon.Close,
                TextColor = GetResource<Color>("DarkGrayColor"),
                FontSize = GetResource<double>("MaterialIconSize"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0, 0, 20, 0),
                HeightRequest = 50,
                WidthRequest = 50
            };
            Grid.SetRow(closeIconLabel, 0);
            Grid.SetColumn(closeIconLabel, 2);
            var closeIconTap = new TapGestureRecognizer { AutomationId = "ServiceItemView_CloseSAPopupCommand", NumberOfTapsRequired = 1 };
            closeIconTap.SetBinding(TapGestureRecognizer.CommandProperty, "CloseSAPopupCommand");
            closeIconLabel.GestureRecognizers.Add(closeIconTap);
            AgreementContent.Children.Add(closeIconLabel);

            var agreementScroll = new ScrollView { HorizontalScrollBarVisibility = ScrollBarVisibility.Never };
            Grid.SetRow(agreementScroll, 1);
            Grid.SetColumnSpan(agreementScroll, 3);

            var agreementGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            agreementGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            agreementGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var headerGrid = new Grid
            {
                RowSpacing = 0,
                Padding = new Thickness(10),
                BackgroundColor = GetResource<Color>("MenuBackgroundColor")
            };
            Grid.SetRow(headerGrid, 0);
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            var nameHeaderLabel = new Label
            {
                AutomationId = "ServiceItemView_NameTitle",
                Text = Translate("NameTitle"),
                VerticalTextAlignment = TextAlignment.Center,
                Style = GetResource<Style>("ExpandTabHeaderStyle")
            };
            headerGrid.Children.Add(nameHeaderLabel);

            var percentageHeaderLabel = new Label
            {
                AutomationId = "ServiceItemView_PercentageTitle",
                Text = "%",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = GetResource<Style>("ExpandTabHeaderStyle")
            };
            Grid.SetColumn(percentageHeaderLabel, 1);
            headerGrid.Children.Add(percentageHeaderLabel);

            var sellingPriceHeaderLabel = new Label
            {
                AutomationId = "ServiceItemView_SellingPriceStaticLabel",
                Text = Translate("SellingPriceStaticLabel"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = GetResource<Style>("ExpandTabHeaderStyle")
            };
            Grid.SetColumn(sellingPriceHeaderLabel, 2);
            headerGrid.Children.Add(sellingPriceHeaderLabel);
            agreementGrid.Children.Add(headerGrid);

            var agreementsStack = new StackLayout
            {
                AutomationId = "ServiceItemView_ServiceAgreements",
                Orientation = StackOrientation.Vertical
            };
            AutomationProperties.SetIsInAccessibleTree(agreementsStack, true);
            Grid.SetRow(agreementsStack, 2);
            agreementsStack.SetBinding(BindableLayout.ItemsSourceProperty, "ServiceAgreements");
            BindableLayout.SetItemTemplate(agreementsStack, new DataTemplate(LoadServiceAgreementTemplate));
            agreementGrid.Children.Add(agreementsStack);

            agreementScroll.Content = agreementGrid;
            AgreementContent.Children.Add(agreementScroll);
            PickerContainer.Content = AgreementContent;
            PickerDailog.Children.Add(PickerContainer);
            mainGrid.Children.Add(PickerDailog);

            SetValue(MainContentProperty, mainGrid);
        }
    }
}
