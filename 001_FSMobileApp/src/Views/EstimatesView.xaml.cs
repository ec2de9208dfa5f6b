/*
 * Builds the estimates page in code. It has a navigation bar with a back button and a title, an
 * add action that shows only while the bound IsEstimateWorkOrder is false, and a list bound to
 * Estimates under a column header. The constructor runs InitializeComponent first, then attaches
 * the per-row cell template.
 */
using System.Collections.Generic;
using FSMobileApp.Extension;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using FSMobileApp.Views.Templates.Cells;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(true)]
    public partial class EstimatesView : WorkOrderBaseView
	{
		public EstimatesView ()
		{
			InitializeComponent ();
            MoreButton.IsVisible = false;

            // This must follow InitializeComponent, because approvedListView is only created there
            // and is null before it runs.
            approvedListView.ItemTemplate = new DataTemplate(() =>
            {
                var estimateCell = new EstimateCell();

                estimateCell.StyleId = "EstimatecellTemp";
                estimateCell.AutomationId = "EquipmentsView_EquipmentCell";
                AutomationProperties.SetIsInAccessibleTree(estimateCell, true);
                // The binding source is the page itself, so each cell reads IsJobSite,
                // RunBusyIndicatorCommand and Editable from the page's view model rather than from
                // its row item.
                estimateCell.SetBinding(EstimateCell.IsJobSiteEstimateProperty, new Binding("BindingContext.IsJobSite", source: EstimateView));
                estimateCell.SetBinding(EstimateCell.RunBusyIndicatorCommandProperty, new Binding("BindingContext.RunBusyIndicatorCommand", source: EstimateView));
                estimateCell.SetBinding(EstimateCell.EditableProperty, new Binding("BindingContext.Editable", source: EstimateView));

                return new ViewCell { View = estimateCell };
            });
        }

        /// <summary>
        /// InitializeComponent sets this to the page so the cell template bindings above can use
        /// the page as their source.
        /// </summary>
        private EstimatesView EstimateView;
        private ListView approvedListView;

        private void InitializeComponent()
        {
            approvedListView = new ListView();

            var nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("EstimateView", this);
            if (StyleId == null)
                StyleId = "EstimateView";
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("approvedListView", approvedListView);
            if (approvedListView.StyleId == null)
                approvedListView.StyleId = "approvedListView";

            EstimateView = this;

            // Page resources
            var resources = new ResourceDictionary();
            Resources = resources;

            var actionContainerStyle = new Style(typeof(BoxView));
            actionContainerStyle.Setters.Add(new Setter { Property = BoxView.CornerRadiusProperty, Value = new CornerRadius(40) });
            actionContainerStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 80d });
            actionContainerStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 80d });
            actionContainerStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetStaticResource("BlueColor") });
            resources.Add("ActionContainerStyle", actionContainerStyle);

            var actionIconStyle = new Style(typeof(Label));
            actionIconStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = GetStaticResource("ExtraBigSize") });
            actionIconStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetStaticResource("WhiteColor") });
            actionIconStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = GetStaticResource("MaterialIcon") });
            actionIconStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            actionIconStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            actionIconStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            resources.Add("ActionIconStyle", actionIconStyle);

            var actionTextStyle = new Style(typeof(Label));
            actionTextStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = GetStaticResource("LittleSize") });
            actionTextStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetStaticResource("WhiteColor") });
            actionTextStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            actionTextStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            actionTextStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            resources.Add("ActionTextStyle", actionTextStyle);

            SetValue(ViewModelLocator.AutoWireViewModelProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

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

            var backIcon = new Label
            {
                AutomationId = "EquipmentsView_BackIcon",
                Text = MaterialIcon.Back,
                Style = (Style)GetStaticResource("HomeIconStyle")
            };
            backStack.Children.Add(backIcon);

            var customerInfoTitle = new Label
            {
                AutomationId = "EquipmentsView_CustomerInfoTitle",
                Text = Translate("CustomerInfo"),
                Style = (Style)GetStaticResource("HomeTextStyle")
            };
            backStack.Children.Add(customerInfoTitle);
            navBarGrid.Children.Add(backStack);

            var backButton = new Button
            {
                AutomationId = "EquipmentsView_BackButton",
                BackgroundColor = Color.Transparent,
                Text = "",
                Visual = VisualMarker.Default
            };
            Grid.SetColumn(backButton, 0);
            backButton.SetBinding(Button.CommandProperty, new Binding("BackPressed"));
            navBarGrid.Children.Add(backButton);

            var titleLabel = new Label
            {
                AutomationId = "EquipmentsView_EquipmentButtonTitle",
                Text = Translate("MBEstimates"),
                FontAttributes = FontAttributes.Bold,
                Style = (Style)GetStaticResource("NavTitleLabelStyle")
            };
            Grid.SetColumn(titleLabel, 1);
            navBarGrid.Children.Add(titleLabel);

            SetValue(NavBarContentProperty, navBarGrid);

            // Main content
            var mainGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 10
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var actionGrid = new Grid
            {
                ColumnSpacing = 15,
                Padding = new Thickness(15, 5),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(actionGrid, 0);
            actionGrid.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsEstimateWorkOrder", converter: (IValueConverter)GetStaticResource("InverseBool")));
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });

            var actionContainer = new BoxView
            {
                Style = (Style)GetStaticResource("ActionContainerStyle")
            };
            Grid.SetRow(actionContainer, 0);
            Grid.SetColumn(actionContainer, 1);
            var notEditableTrigger = new DataTrigger(typeof(BoxView))
            {
                Binding = new Binding("Editable"),
                Value = "false"
            };
            notEditableTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = GetStaticResource("DarkGrayColor")
            });
            actionContainer.Triggers.Add(notEditableTrigger);
            actionGrid.Children.Add(actionContainer);

            var addStack = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(addStack, 0);
            Grid.SetColumn(addStack, 1);
            addStack.SetBinding(VisualElement.IsEnabledProperty, new Binding("Editable"));

            var addTap = new TapGestureRecognizer
            {
                AutomationId = "EquipmentsView_AddEquipment"
            };
            addTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("AddEstimate"));
            addStack.GestureRecognizers.Add(addTap);

            var addIcon = new Label
            {
                AutomationId = "EquipmentsView_AddIcon",
                Text = MaterialIcon.Add,
                Style = (Style)GetStaticResource("ActionIconStyle")
            };
            addStack.Children.Add(addIcon);

            var addTitle = new Label
            {
                AutomationId = "EquipmentsView_EquipmentAddNewTitle",
                Text = Translate("EquipmentAddNewTitle"),
                Style = (Style)GetStaticResource("ActionTextStyle")
            };
            addStack.Children.Add(addTitle);
            actionGrid.Children.Add(addStack);
            mainGrid.Children.Add(actionGrid);

            // Estimates list
            approvedListView.AutomationId = "EquipmentsView_EquipmentsList";
            AutomationProperties.SetIsInAccessibleTree(approvedListView, true);
            Grid.SetRow(approvedListView, 1);
            approvedListView.SetBinding(VisualElement.HeightRequestProperty,
                new Binding("ItemsSource.Count",
                    converter: (IValueConverter)GetStaticResource("HeightCalculateConverter"),
                    source: approvedListView));
            approvedListView.VerticalOptions = LayoutOptions.FillAndExpand;
            approvedListView.HasUnevenRows = true;
            approvedListView.Footer = " ";
            approvedListView.SetBinding(ListView.ItemsSourceProperty, new Binding("Estimates"));
            approvedListView.RowHeight = 72;
            approvedListView.SelectionMode = ListViewSelectionMode.None;

            var headerGrid = new Grid
            {
                ColumnSpacing = 8,
                Padding = new Thickness(20, 0, 0, 0)
            };
            for (int column = 0; column < 6; column++)
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            var idHeader = CreateHeaderLabel("MBEstimateID", 0);
            idHeader.AutomationId = "EquipmentsView_Header_ManufacturerModelTitle";
            headerGrid.Children.Add(idHeader);

            var titleHeader = CreateHeaderLabel("MBEstimateTitle", 1);
            titleHeader.AutomationId = "EquipmentsView_Header_TypeTitle";
            headerGrid.Children.Add(titleHeader);

            var createDateHeader = CreateHeaderLabel("MBEstimateCreateDate", 2);
            createDateHeader.AutomationId = "EquipmentsView_Header_SerialTitle";
            headerGrid.Children.Add(createDateHeader);

            var totalHeader = CreateHeaderLabel("Total", 3);
            totalHeader.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EC_Model_{0}"));
            headerGrid.Children.Add(totalHeader);

            var statusHeader = CreateHeaderLabel("MBEstimateStatus", 4);
            statusHeader.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EC_Model_{0}"));
            headerGrid.Children.Add(statusHeader);

            var assignedToHeader = CreateHeaderLabel("MBEstimateAssignedTo", 5);
            assignedToHeader.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EC_Model_{0}"));
            headerGrid.Children.Add(assignedToHeader);

            var headerSeparator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)GetStaticResource("ShadowBlueColor")
            };
            Grid.SetColumnSpan(headerSeparator, 6);
            Grid.SetRow(headerSeparator, 1);
            headerGrid.Children.Add(headerSeparator);

            approvedListView.Header = headerGrid;

            // The item template (an EstimateCell per row) is set by the constructor.
            mainGrid.Children.Add(approvedListView);

            SetValue(MainContentProperty, mainGrid);
        }

        private Label CreateHeaderLabel(string textKey, int column)
        {
            var label = new Label
            {
                Style = (Style)GetStaticResource("ListHeaderTitleLabelStyle"),
                FontSize = (double)GetStaticResource("MidMediumSize"),
                Text = Translate(textKey),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(label, column);
            return label;
        }

        /// <summary>
        /// Looks in the page's Resources first and then in the application's resources; if neither
        /// has the key, it throws KeyNotFoundException.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        /// <summary>
        /// Calls the translation markup extension directly to get the localized text for a key.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
