/*
 * Builds the material item screen in code: a nav bar, a modal popup of other stocking locations,
 * and switchable detail and inventory panes, all bound by property name to an auto-wired view
 * model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using FSMobileApp.Extension;
using FSMobileApp.Views.Templates;
using FSMobileApp.ViewModels;
using FSMobileApp.Models;
using FSMobileApp.ViewModels.Base;

namespace FSMobileApp.Views
{
    public partial class MaterialRequiredItemView : BaseView
    {

        private object FindResource(string key)
        {
            // Page resources are checked first, then application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private void InitializeComponent()
        {
            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("MaterialRequiredItem", this);
            MaterialRequiredItem = this;

            var resources = new ResourceDictionary();
            Resources = resources;

            resources.Add("HomeIconStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = FindResource("BigSize") },
                    new Setter { Property = Label.TextColorProperty, Value = FindResource("WhiteColor") },
                    new Setter { Property = Label.FontFamilyProperty, Value = FindResource("MaterialIcon") },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.End },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Start }
                }
            });
            resources.Add("ActionLabelStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = FindResource("MidMediumSize") },
                    new Setter { Property = Label.TextColorProperty, Value = FindResource("WhiteColor") },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                }
            });
            resources.Add("ExpandTabHeaderStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = FindResource("MediumSize") },
                    new Setter { Property = Label.TextColorProperty, Value = FindResource("GrayColor") },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("MenuBackgroundColor") }
                }
            });
            resources.Add("OtherLocListRowStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = FindResource("MediumSize") },
                    new Setter { Property = Label.TextColorProperty, Value = FindResource("GrayColor") }
                }
            });

            SetValue(ViewModelLocator.AutoWireViewModelProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            // Navigation bar
            var navBar = new Grid { RowSpacing = 0, ColumnSpacing = 0, Padding = new Thickness(0) };
            navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            var cancelLabel = new Label
            {
                AutomationId = "MaterialRequiredItemView_CancelNavTitle",
                Text = Translate("CancelNavTitle"),
                HorizontalOptions = LayoutOptions.Start,
                Style = (Style)FindResource("NavTitleLabelStyle"),
                TextDecorations = TextDecorations.Underline,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(cancelLabel, 0);
            var backTap = new TapGestureRecognizer
            {
                AutomationId = "MaterialRequiredItemView_BackCommand",
                NumberOfTapsRequired = 1
            };
            backTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BackCommand"));
            cancelLabel.GestureRecognizers.Add(backTap);
            navBar.Children.Add(cancelLabel);

            var rightStack = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(rightStack, 2);

            var navTitleLabel = new Label
            {
                AutomationId = "MaterialRequiredItemView_NavTitle",
                Text = "",
                Style = (Style)FindResource("NavTitleLabelStyle"),
                TextDecorations = TextDecorations.Underline,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            rightStack.Children.Add(navTitleLabel);

            var doneLabel = new Label
            {
                AutomationId = "MaterialRequiredItemView_DoneTitle",
                Text = Translate("DoneLowerTitle"),
                Style = (Style)FindResource("NavTitleLabelStyle"),
                TextDecorations = TextDecorations.Underline,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            var doneTap = new TapGestureRecognizer
            {
                AutomationId = "MaterialRequiredItemView_DoneCommand",
                NumberOfTapsRequired = 1
            };
            doneTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DoneCommand"));
            doneLabel.GestureRecognizers.Add(doneTap);
            rightStack.Children.Add(doneLabel);
            navBar.Children.Add(rightStack);

            var titleStack = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(titleStack, 1);

            var itemNoLabel = new Label
            {
                AutomationId = "MaterialRequiredItemView_ItemNo",
                Style = (Style)FindResource("NavTitleLabelStyle"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            itemNoLabel.SetBinding(Label.TextProperty, new Binding("WorkTicketMaterialsRequired.ItemNo", stringFormat: "Item No. {0}"));
            titleStack.Children.Add(itemNoLabel);

            var itemDetailsTitle = new Label
            {
                AutomationId = "MaterialRequiredItemView_ItemDetailsTitle",
                Text = Translate("ItemDetails"),
                Style = (Style)FindResource("NavSubTitleLabelStyle"),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            titleStack.Children.Add(itemDetailsTitle);
            navBar.Children.Add(titleStack);

            SetValue(BaseView.NavBarContentProperty, navBar);

            // Other stocking locations popup
            var popup = new RadPopup
            {
                IsModal = true,
                OutsideBackgroundColor = Color.FromRgba(0, 0, 0, 48),
                Placement = PlacementMode.Center
            };
            popup.SetBinding(PopupBase.IsOpenProperty, new Binding("OpenSyncedLocationsPopup", BindingMode.TwoWay));
            OtherLocPopup = popup;

            var border = new RadBorder
            {
                WidthRequest = 520,
                CornerRadius = new Thickness(8),
                BackgroundColor = Color.Transparent
            };
            border.SetBinding(VisualElement.HeightRequestProperty, new Binding("SyncRadPopUpHeight"));

            var innerLayout = new Grid { BackgroundColor = Color.Transparent };
            GridInnerLayoutOtherLocation = innerLayout;

            var frame = new Frame
            {
                Visual = VisualMarker.Material,
                HasShadow = true,
                CornerRadius = 5f,
                BackgroundColor = (Color)FindResource("WhiteColor")
            };

            var popupGrid = new Grid { RowSpacing = 10, ColumnSpacing = 0 };
            Grid.SetRow(popupGrid, 1);
            popupGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("WorkTicketMaterialsRequired.OtherLocationsCount"));
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var headerGrid = new Grid();
            Grid.SetRow(headerGrid, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var otherLocTitle = new Label
            {
                AutomationId = "MaterialRequiredItemView_OtherStockingLocTitle",
                Text = Translate("OtherStockingLocTitle"),
                FontAttributes = FontAttributes.Bold,
                FontSize = (double)FindResource("LargerSize"),
                TextColor = (Color)FindResource("DarkestGrayColor"),
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(otherLocTitle, 0);
            headerGrid.Children.Add(otherLocTitle);

            var closeIcon = new Label
            {
                AutomationId = "MaterialRequiredItemView_OtherStockingLoc_CloseIcon",
                Text = MaterialIcon.Close,
                Style = (Style)FindResource("HomeIconStyle"),
                TextColor = (Color)FindResource("GrayColor"),
                FontSize = (double)FindResource("BigSize"),
                HeightRequest = 40,
                WidthRequest = 40,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(closeIcon, 1);
            headerGrid.Children.Add(closeIcon);

            var closeButton = new Button
            {
                AutomationId = "MaterialRequiredItemView_OtherStockingLoc_CloseButton",
                Text = "",
                BackgroundColor = Color.Transparent,
                Visual = VisualMarker.Default
            };
            Grid.SetColumn(closeButton, 1);
            CloseButton = closeButton;
            headerGrid.Children.Add(closeButton);
            popupGrid.Children.Add(headerGrid);

            var columnsGrid = new Grid
            {
                RowSpacing = 0,
                Padding = new Thickness(10),
                BackgroundColor = (Color)FindResource("MenuBackgroundColor")
            };
            Grid.SetRow(columnsGrid, 1);
            columnsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            columnsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            columnsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            columnsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            columnsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            var locationNameLabel = new Label
            {
                AutomationId = "MaterialRequiredItemView_OL_LocationName",
                Text = Translate("LocationNameTitle"),
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)FindResource("ExpandTabHeaderStyle")
            };
            Grid.SetColumn(locationNameLabel, 1);
            columnsGrid.Children.Add(locationNameLabel);

            var qohLabel = new Label
            {
                AutomationId = "MaterialRequiredItemView_OL_QOH",
                Text = Translate("QOH"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)FindResource("ExpandTabHeaderStyle")
            };
            Grid.SetColumn(qohLabel, 2);
            columnsGrid.Children.Add(qohLabel);

            var uomLabel = new Label
            {
                AutomationId = "MaterialRequiredItemView_OL_UOM",
                Text = Translate("UOM"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)FindResource("ExpandTabHeaderStyle")
            };
            Grid.SetColumn(uomLabel, 3);
            columnsGrid.Children.Add(uomLabel);
            popupGrid.Children.Add(columnsGrid);

            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            Grid.SetRow(scrollView, 2);

            var stockInfoStack = new StackLayout
            {
                AutomationId = "MaterialRequiredItemView_OtherLocationStockInfo",
                Orientation = StackOrientation.Vertical
            };
            AutomationProperties.SetIsInAccessibleTree(stockInfoStack, true);
            stockInfoStack.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("WorkTicketMaterialsRequired.OtherLocationStockInfo"));
            BindableLayout.SetItemTemplate(stockInfoStack, new DataTemplate(LoadDataTemplate));
            scrollView.Content = stockInfoStack;
            popupGrid.Children.Add(scrollView);

            var applyButton = new RadButton
            {
                AutomationId = "MaterialRequiredItemView_ApplySyncedLocationButton",
                WidthRequest = 80,
                BackgroundColor = (Color)FindResource("BlueColor"),
                Text = Translate("ApplyTitle"),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(applyButton, 3);
            applyButton.SetBinding(Button.CommandProperty, new Binding("ApplySyncedLocationCommand"));
            popupGrid.Children.Add(applyButton);

            frame.Content = popupGrid;
            innerLayout.Children.Add(frame);
            border.Content = innerLayout;
            popup.Content = border;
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
            Grid.SetColumn(tabStack, 0);

            var itemDetailsButton = new RadButton
            {
                AutomationId = "MaterialRequiredItemView_ItemDetailsButton",
                Text = Translate("ItemDetails")
            };
            itemDetailsButton.SetBinding(VisualElement.StyleProperty, new Binding("ItemDetailStyle"));
            itemDetailsButton.SetBinding(Button.CommandProperty, new Binding("ItemDetailsCommand"));
            tabStack.Children.Add(itemDetailsButton);

            var inventoryButton = new RadButton
            {
                AutomationId = "MaterialRequiredItemView_InventoryButton",
                Text = Translate("Inventory")
            };
            inventoryButton.SetBinding(VisualElement.StyleProperty, new Binding("AdvanceInventoryStyle"));
            inventoryButton.SetBinding(Button.CommandProperty, new Binding("AdvanceInventoryCommand"));
            tabStack.Children.Add(inventoryButton);
            mainGrid.Children.Add(tabStack);

            var detailsContainer = new ContentView();
            Grid.SetRow(detailsContainer, 1);
            detailsContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowItemDetails"));
            var detailsView = new MaterialRequiredItemDetailsView
            {
                AutomationId = "MaterialRequiredItemView_MaterialRequiredItemDetailsView"
            };
            detailsView.SetBinding(MaterialRequiredItemDetailsView.ImageTapCommandProperty, new Binding("SelectImageCommand"));
            detailsContainer.Content = detailsView;
            mainGrid.Children.Add(detailsContainer);

            var inventoryContainer = new ContentView();
            Grid.SetRow(inventoryContainer, 1);
            inventoryContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowAdvanceInventory"));
            inventoryContainer.Content = new MaterialRequiredInventoryView
            {
                AutomationId = "MaterialRequiredItemView_MaterialRequiredInventoryView"
            };
            mainGrid.Children.Add(inventoryContainer);

            var longTextEditor = new LongTextEditor
            {
                AutomationId = "MaterialRequiredItemView_LongTextEditor"
            };
            Grid.SetRowSpan(longTextEditor, 2);
            longTextEditor.SetBinding(LongTextEditor.TitleProperty, new Binding("PopupTitle"));
            longTextEditor.SetBinding(LongTextEditor.TextProperty, new Binding("PopupLongText"));
            longTextEditor.SetBinding(LongTextEditor.EditableProperty, new Binding("IsPopupEditable"));
            longTextEditor.SetBinding(LongTextEditor.IsOpenProperty, new Binding("EditTextPopup", BindingMode.TwoWay));
            longTextEditor.SetBinding(VisualElement.IsVisibleProperty, new Binding("EditTextPopup", BindingMode.TwoWay));
            LongTextPopup = longTextEditor;
            mainGrid.Children.Add(longTextEditor);

            SetValue(BaseView.MainContentProperty, mainGrid);
        }
    }
}
