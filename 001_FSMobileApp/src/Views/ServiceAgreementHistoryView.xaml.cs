/*
 * Builds, in code, a page that lists service agreement history rows and shows a modal item-detail
 * popup over them. The constructor runs InitializeComponent to create the styles, nav bar, popup
 * and list, then hides the inherited More button and hooks up the Done button. The popup's open
 * state is bound two-way to the view model's ItemDetailPopup flag, so the Done handler closes it
 * by clearing that flag. Each row cell sends its commands to the page's view model, and pressing
 * back first releases that view model's downloader.
 */
using System;
using System.Collections.Generic;
using FSMobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matcha.BackgroundService;
using FSMobileApp.Extension;
using FSMobileApp.Models;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using FSMobileApp.Views.Templates.Cells;

namespace FSMobileApp.Views
{
    /// <summary>
    /// Purpose		:	Service Agreement TXN List View
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceAgreementHistoryView : WorkOrderBaseView
    {
        public ServiceAgreementHistoryView()
        {
            InitializeComponent();
            MoreButton.IsVisible = false;
            DoneBtn.Clicked += OnDonePopupClicked;

            ServiceHistoryListView.ItemTemplate = new DataTemplate(CreateServiceHistoryCell);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The popup's inner grid takes the full page width, so the bordered frame, with its
            // 50-unit side padding, centres across the whole screen.
            GridInnerLayout.WidthRequest = width;
        }

        private void OnDonePopupClicked(object sender, EventArgs e)
        {
            ServiceAgreementHistoryViewModel viewModel = BindingContext as ServiceAgreementHistoryViewModel;
            if (viewModel != null)
            {
                // Clearing the flag closes the popup through the two-way IsOpen binding.
                viewModel.ItemDetailPopup = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            ServiceAgreementHistoryViewModel viewModel = BindingContext as ServiceAgreementHistoryViewModel;
            if (viewModel != null)
            {
                // Runs before base handling so the downloader is released while the view model is
                // still bound.
                viewModel.RemoveDownloader();
            }

            return base.OnBackButtonPressed();
        }

        private ServiceAgreementHistoryView ServiceAgHistoryView;
        private RadPopup ItemDetailPop;
        private Grid GridInnerLayout;
        private RadButton DoneBtn;
        private ListView ServiceHistoryListView;

        /// <summary>
        /// The three local styles are added to Resources first, because later controls look them up
        /// by key through FindStaticResource.
        /// </summary>
        private void InitializeComponent()
        {
            ServiceAgHistoryView = this;

            var resources = new ResourceDictionary();
            Resources = resources;

            var homeIconStyle = new Style(typeof(Label));
            homeIconStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = FindStaticResource("BigSize") });
            homeIconStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindStaticResource("WhiteColor") });
            homeIconStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = FindStaticResource("MaterialIcon") });
            homeIconStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            homeIconStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            homeIconStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            resources.Add("HomeIconStyle", homeIconStyle);

            var headerLabelStyle = new Style(typeof(Label));
            headerLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = FindStaticResource("LargerSize") });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindStaticResource("BlackColor") });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            headerLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(15, 0) });
            resources.Add("HeaderLabelStyle", headerLabelStyle);

            var actionButtonStyle = new Style(typeof(RadButton));
            actionButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = FindStaticResource("MediumSize") });
            actionButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = FindStaticResource("WhiteColor") });
            actionButtonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });
            actionButtonStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 40d });
            actionButtonStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 80d });
            actionButtonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 2 });
            resources.Add("ActionButton", actionButtonStyle);

            SetValue(ViewModelLocator.AutoWireViewModelProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            // Navigation bar
            var navBar = new Grid();
            navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5.4, GridUnitType.Star) });
            navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.1, GridUnitType.Star) });

            var backLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
                Spacing = 5,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(backLayout, 0);
            backLayout.Children.Add(new Label
            {
                AutomationId = "ServiceAgreementHistoryView_BackIcon",
                Text = MaterialIcon.Back,
                Style = (Style)FindStaticResource("HomeIconStyle")
            });
            backLayout.Children.Add(new Label
            {
                AutomationId = "ServiceAgreementHistoryView_ServiceAgreementsTitle",
                Text = Translate("ServiceAgreementsTitle"),
                Style = (Style)FindStaticResource("HomeTextStyle")
            });
            navBar.Children.Add(backLayout);

            var backButton = new Button
            {
                AutomationId = "ServiceAgreementHistoryView_BackPressed",
                BackgroundColor = Color.Transparent,
                Text = "",
                Visual = VisualMarker.Default
            };
            Grid.SetColumn(backButton, 0);
            backButton.SetBinding(Button.CommandProperty, "BackPressed");
            navBar.Children.Add(backButton);

            var titleLabel = new Label
            {
                AutomationId = "ServiceAgreementHistoryView_ServiceAgreementHistoryStatic",
                Text = Translate("ServiceAgreementHistoryStatic"),
                FontAttributes = FontAttributes.Bold,
                Style = (Style)FindStaticResource("NavTitleLabelStyle")
            };
            Grid.SetColumn(titleLabel, 1);
            navBar.Children.Add(titleLabel);

            SetValue(NavBarContentProperty, navBar);

            // Main content
            var mainGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 20, 0, 0)
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Item detail popup
            ItemDetailPop = new RadPopup
            {
                IsModal = true,
                OutsideBackgroundColor = new Color(0, 0, 0, 0.43529412150382996),
                Placement = PlacementMode.Center,
                AnimationType = PopupAnimationType.Zoom
            };
            ItemDetailPop.SetBinding(PopupBase.IsOpenProperty, "ItemDetailPopup", BindingMode.TwoWay);
            Grid.SetRowSpan(ItemDetailPop, 3);

            var popupBorder = new RadBorder
            {
                CornerRadius = new Thickness(4),
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(50, 0)
            };

            GridInnerLayout = new Grid { BackgroundColor = Color.Transparent };

            var popupFrame = new Frame
            {
                Visual = VisualMarker.Material,
                Padding = new Thickness(0),
                CornerRadius = 4f,
                BackgroundColor = (Color)FindStaticResource("WhiteColor"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var popupGrid = new Grid
            {
                WidthRequest = 650,
                Padding = new Thickness(0, 10)
            };
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(420) });

            var itemDetailsLabel = new Label
            {
                AutomationId = "ServiceAgreementHistoryView_ItemDetails",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = Translate("ItemDetails"),
                Style = (Style)FindStaticResource("HeaderLabelStyle")
            };
            Grid.SetRow(itemDetailsLabel, 0);
            popupGrid.Children.Add(itemDetailsLabel);

            var detailScroll = new ScrollView
            {
                HeightRequest = 420,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            Grid.SetRow(detailScroll, 1);

            var detailLayout = new StackLayout
            {
                Padding = new Thickness(15, 0),
                Margin = new Thickness(0),
                Spacing = 0
            };

            detailLayout.Children.Add(new Label
            {
                AutomationId = "ServiceAgreementHistoryView_ItemNumberStaticLabel",
                Text = Translate("ItemNumberStaticLabel"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Style)FindStaticResource("HeaderLabelStyle"),
                Margin = new Thickness(0, 5, 0, 0)
            });

            var itemNumberLabel = new Label
            {
                AutomationId = "ServiceAgreementHistoryView_ServiceAgreementItemNo",
                Margin = new Thickness(0, 12, 0, 0),
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = (Color)FindStaticResource("BlackColor"),
                FontSize = (double)FindStaticResource("LargeSize")
            };
            itemNumberLabel.SetBinding(Label.TextProperty, "ServiceAgreementHistory.ServiceAgreementItemNo");
            detailLayout.Children.Add(itemNumberLabel);

            detailLayout.Children.Add(new Label
            {
                AutomationId = "ServiceAgreementHistoryView_DescriptionStaticLabel",
                Margin = new Thickness(0, 20, 0, 0),
                Text = Translate("DescriptionStaticLabel"),
                Style = (Style)FindStaticResource("HeaderLabelStyle")
            });

            var itemDescriptionLabel = new Label
            {
                AutomationId = "ServiceAgreementHistoryView_ServiceAgreementItemDesc",
                Margin = new Thickness(0, 12, 0, 0),
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = (Color)FindStaticResource("BlackColor"),
                FontSize = (double)FindStaticResource("LargeSize")
            };
            itemDescriptionLabel.SetBinding(Label.TextProperty, "ServiceAgreementHistory.ServiceAgreementItemDesc");
            detailLayout.Children.Add(itemDescriptionLabel);

            detailScroll.Content = detailLayout;
            popupGrid.Children.Add(detailScroll);

            DoneBtn = new RadButton
            {
                AutomationId = "ServiceAgreementHistoryView_DoneBtn",
                Margin = new Thickness(10, 0),
                Style = (Style)FindStaticResource("ActionButton"),
                BackgroundColor = (Color)FindStaticResource("BlueColor"),
                Text = Translate("DoneLowerTitle")
            };
            Grid.SetRow(DoneBtn, 2);
            popupGrid.Children.Add(DoneBtn);

            popupFrame.Content = popupGrid;
            GridInnerLayout.Children.Add(popupFrame);
            popupBorder.Content = GridInnerLayout;
            ItemDetailPop.Content = popupBorder;
            mainGrid.SetValue(RadPopup.PopupProperty, ItemDetailPop);

            // Service agreement history list
            ServiceHistoryListView = new ListView
            {
                AutomationId = "ServiceAgreementHistoryView_ServiceHistoryListView",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                Footer = " ",
                RowHeight = 72,
                SelectionMode = ListViewSelectionMode.None
            };
            AutomationProperties.SetIsInAccessibleTree(ServiceHistoryListView, true);
            ServiceHistoryListView.SetBinding(VisualElement.HeightRequestProperty, new Binding(
                "ItemsSource.Count",
                converter: (IValueConverter)FindStaticResource("HeightCalculateConverter"),
                source: ServiceAgHistoryView));
            ServiceHistoryListView.SetBinding(ListView.ItemsSourceProperty, "ServiceAgreementHistorys");

            var listHeader = new Grid { ColumnSpacing = 10 };
            listHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            listHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            listHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            listHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            listHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            listHeader.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            listHeader.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            var agreementNumberLabel = new Label
            {
                AutomationId = "ServiceAgreementHistoryView_AgreementNumber",
                Style = (Style)FindStaticResource("ListHeaderTitleLabelStyle"),
                FontSize = (double)FindStaticResource("MidMediumSize"),
                Text = Translate("AgreementNumber"),
                Margin = new Thickness(10, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(agreementNumberLabel, 0);
            listHeader.Children.Add(agreementNumberLabel);

            var startDateLabel = new Label
            {
                AutomationId = "ServiceAgreementHistoryView_AgreementStartDate",
                Style = (Style)FindStaticResource("ListHeaderTitleLabelStyle"),
                FontSize = (double)FindStaticResource("MidMediumSize"),
                Text = Translate("AgreementStartDate"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(startDateLabel, 1);
            listHeader.Children.Add(startDateLabel);

            var expireDateLabel = new Label
            {
                AutomationId = "ServiceAgreementHistoryView_AgreementExpireDate",
                Style = (Style)FindStaticResource("ListHeaderTitleLabelStyle"),
                FontSize = (double)FindStaticResource("MidMediumSize"),
                Text = Translate("AgreementExpireDate"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(expireDateLabel, 2);
            listHeader.Children.Add(expireDateLabel);

            var statusLabel = new Label
            {
                AutomationId = "ServiceAgreementHistoryView_AgreementStatusStatic",
                Style = (Style)FindStaticResource("ListHeaderTitleLabelStyle"),
                FontSize = (double)FindStaticResource("MidMediumSize"),
                Text = Translate("AgreementStatusStatic"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(statusLabel, 3);
            listHeader.Children.Add(statusLabel);

            var headerSeparator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)FindStaticResource("ShadowBlueColor")
            };
            Grid.SetColumnSpan(headerSeparator, 5);
            Grid.SetRow(headerSeparator, 1);
            listHeader.Children.Add(headerSeparator);

            ServiceHistoryListView.Header = listHeader;
            ServiceHistoryListView.ItemTemplate = new DataTemplate(CreateServiceHistoryCell);

            mainGrid.Children.Add(ServiceHistoryListView);

            SetValue(MainContentProperty, mainGrid);
        }

        private object FindStaticResource(string key)
        {
            // Page-level resources take precedence, and only keys absent here fall through to the
            // application dictionary.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private object CreateServiceHistoryCell()
        {
            var historyCell = new ServiceAgreementHistoryCell
            {
                StyleId = "ServiceAgreementHistoryCell"
            };
            AutomationProperties.SetIsInAccessibleTree(historyCell, true);
            // The binding source is the page, so this path resolves against the page's view model
            // rather than the row item that each cell gets as its own context.
            historyCell.SetBinding(ServiceAgreementHistoryCell.OpenPopUpCommandProperty,
                new Binding("BindingContext.OpenPopUpCommand", source: ServiceAgHistoryView));
            historyCell.SetBinding(ServiceAgreementHistoryCell.SelectedActionCommandProperty,
                new Binding("BindingContext.SelectedActionCommand", source: ServiceAgHistoryView));

            var viewCell = new ViewCell
            {
                View = historyCell
            };
            AutomationProperties.SetIsInAccessibleTree(viewCell, true);
            return viewCell;
        }
    }
}
