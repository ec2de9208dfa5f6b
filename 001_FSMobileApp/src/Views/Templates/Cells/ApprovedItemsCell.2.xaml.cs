using FFImageLoading.Cache;
using FFImageLoading.Forms;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;

namespace FSMobileApp.Views.Templates.Cells
{
    public partial class ApprovedItemsCell : ContentView
    {
        public ApprovedItemsCell()
        {
            InitializeComponent();
        }

        private object GetStaticResource(string key)
        {
            // Cell-local styles such as LineStyle must win over application keys, so this
            // dictionary is checked first.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Styles are added to Resources before any view looks them up by key.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();

            var expanderLabelStyle = new Style(typeof(Label));
            expanderLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = GetStaticResource("MidMediumSize") });
            expanderLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetStaticResource("BlackColor") });
            expanderLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Start });
            Resources.Add("ExpanderLabelStyle", expanderLabelStyle);

            var lineStyle = new Style(typeof(BoxView));
            lineStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(-15, 0) });
            lineStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetStaticResource("SkyBlueColor") });
            Resources.Add("LineStyle", lineStyle);

            var iconStyle = new Style(typeof(Label));
            iconStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = GetStaticResource("BigSize") });
            iconStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetStaticResource("BlueColor") });
            iconStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = GetStaticResource("MaterialIcon") });
            iconStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            iconStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            iconStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            Resources.Add("IconStyle", iconStyle);

            BackgroundColor = (Color)GetStaticResource("WhiteColor");

            var rootGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = 70 });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });

            var topLine = new BoxView();
            Grid.SetRow(topLine, 0);
            topLine.Style = (Style)GetStaticResource("LineStyle");
            rootGrid.Children.Add(topLine);

            var itemGrid = new Grid { ColumnSpacing = 10, Padding = new Thickness(0, 5, 0, 5) };
            Grid.SetRow(itemGrid, 1);
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5.7, GridUnitType.Star) });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.8, GridUnitType.Star) });
            var statusActionGridColumn = new ColumnDefinition { Width = 40 };
            itemGrid.ColumnDefinitions.Add(statusActionGridColumn);

            // Line counter
            var counterBorder = new RadBorder
            {
                BorderColor = (Color)GetStaticResource("LightGrayColor"),
                HeightRequest = 15,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 4, 0, 0),
                Padding = new Thickness(2, 0)
            };
            Grid.SetColumn(counterBorder, 0);
            counterBorder.SetValue(RadBorder.BorderThicknessProperty, new Thickness(0, 1, 1, 1));
            counterBorder.SetValue(RadBorder.CornerRadiusProperty, new Thickness(2));

            var labelCounter = new Label
            {
                FontSize = 8,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            labelCounter.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_LineCounter_{0}"));
            labelCounter.SetBinding(Label.TextProperty, new Binding("LineCounter", BindingMode.TwoWay, stringFormat: "{0:D2}"));
            counterBorder.Content = labelCounter;
            itemGrid.Children.Add(counterBorder);

            // Thumbnail
            var thumbnailImage = new CachedImage
            {
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                HeightRequest = 60,
                CacheType = CacheType.All
            };
            thumbnailImage.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_ThumbnailImage_{0}"));
            Grid.SetColumn(thumbnailImage, 1);
            thumbnailImage.SetBinding(CachedImage.SourceProperty, new Binding("ThumbnailImagePathUrl", converter: (IValueConverter)GetStaticResource("ImageFileToImageSourceConverter")));
            itemGrid.Children.Add(thumbnailImage);

            // Item number and description
            var descriptionStack = new StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(descriptionStack, 2);

            var itemNumberLabel = new Label();
            itemNumberLabel.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_ItemNumber_{0}"));
            Grid.SetColumn(itemNumberLabel, 1);
            itemNumberLabel.SetBinding(Label.TextProperty, new Binding("ItemNumber"));
            itemNumberLabel.FontSize = (double)GetStaticResource("MidMediumSize");
            itemNumberLabel.Style = (Style)GetStaticResource("ExpanderLabelStyle");
            itemNumberLabel.TextColor = (Color)GetStaticResource("BlueColor");
            itemNumberLabel.LineBreakMode = LineBreakMode.TailTruncation;
            itemNumberLabel.VerticalTextAlignment = TextAlignment.Center;
            descriptionStack.Children.Add(itemNumberLabel);

            var descriptionLabel = new Label();
            descriptionLabel.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_Description_{0}"));
            Grid.SetColumn(descriptionLabel, 1);
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
            descriptionLabel.FontSize = (double)GetStaticResource("MediumSize");
            descriptionLabel.Style = (Style)GetStaticResource("ExpanderLabelStyle");
            descriptionLabel.TextColor = (Color)GetStaticResource("GrayTextColor");
            descriptionLabel.MaxLines = 2;
            descriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;
            descriptionLabel.VerticalTextAlignment = TextAlignment.Center;
            descriptionStack.Children.Add(descriptionLabel);
            itemGrid.Children.Add(descriptionStack);

            // Prices
            var priceStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 5
            };
            Grid.SetColumn(priceStack, 3);

            var totalPriceLabel = new Label();
            totalPriceLabel.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_TotalPrice_{0}"));
            totalPriceLabel.SetBinding(Label.TextProperty, new Binding("TotalPrice", stringFormat: "{0:C}"));
            totalPriceLabel.Style = (Style)GetStaticResource("ExpanderLabelStyle");
            totalPriceLabel.FontSize = (double)GetStaticResource("LargerSize");
            totalPriceLabel.HorizontalTextAlignment = TextAlignment.Center;

            var agreementPriceTrigger = new MultiTrigger(typeof(Label));
            agreementPriceTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("IsPriceChanged"),
                Value = "False"
            });
            agreementPriceTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("AgreementPrice", converter: (IValueConverter)GetStaticResource("HasValueConverter")),
                Value = "true"
            });
            agreementPriceTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetStaticResource("GreenColor") });
            totalPriceLabel.Triggers.Add(agreementPriceTrigger);
            priceStack.Children.Add(totalPriceLabel);

            var subTotalLabel = new Label();
            subTotalLabel.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_SubTotalAmount_{0}"));
            subTotalLabel.SetBinding(Label.TextProperty, new Binding("SubTotalAmount"));
            subTotalLabel.FontSize = (double)GetStaticResource("LittleSize");
            subTotalLabel.TextColor = (Color)GetStaticResource("GrayTextColor");
            subTotalLabel.HorizontalTextAlignment = TextAlignment.Center;
            priceStack.Children.Add(subTotalLabel);
            itemGrid.Children.Add(priceStack);

            // Note icon
            var noteIcon = new Label();
            noteIcon.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_NoteIcon_{0}"));
            Grid.SetColumn(noteIcon, 4);
            noteIcon.Text = MaterialIcon.Note;
            noteIcon.Style = (Style)GetStaticResource("IconStyle");
            noteIcon.HeightRequest = 40;
            noteIcon.IsVisible = false;
            noteIcon.WidthRequest = 40;
            noteIcon.VerticalOptions = LayoutOptions.Center;

            var noteVisibleTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("NoteVisible"),
                Value = "True"
            };
            noteVisibleTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = true });
            noteIcon.Triggers.Add(noteVisibleTrigger);

            var noteTap = new TapGestureRecognizer();
            noteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OpenNoteCommand", source: this));
            noteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            noteIcon.GestureRecognizers.Add(noteTap);
            itemGrid.Children.Add(noteIcon);

            // Estimate icon
            var estimateIcon = new Label();
            estimateIcon.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "WorkOrderItemsCell_OpenNoteIcon_{0}"));
            Grid.SetColumn(estimateIcon, 5);
            estimateIcon.Text = MaterialIcon.Duplicate;
            estimateIcon.Style = (Style)GetStaticResource("IconStyle");
            estimateIcon.HeightRequest = 40;
            estimateIcon.WidthRequest = 40;
            estimateIcon.VerticalOptions = LayoutOptions.Center;
            estimateIcon.SetBinding(IsVisibleProperty, new Binding("IsEstimate"));
            itemGrid.Children.Add(estimateIcon);

            // Work status
            var workStatus = new Label();
            workStatus.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_WorkStatusName_{0}"));
            Grid.SetColumn(workStatus, 6);
            workStatus.SetBinding(Label.TextProperty, new Binding("WorkStatusName", BindingMode.TwoWay));
            workStatus.Style = (Style)GetStaticResource("ExpanderLabelStyle");
            workStatus.VerticalTextAlignment = TextAlignment.Center;
            workStatus.HorizontalTextAlignment = TextAlignment.Center;
            itemGrid.Children.Add(workStatus);

            // Status action
            var statusActionContainer = new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, -25, 0),
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(statusActionContainer, 7);

            var dotGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            dotGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var dotBox = new BoxView();
            Grid.SetRow(dotBox, 0);
            dotBox.BackgroundColor = (Color)GetStaticResource("LightGrayColor");
            dotBox.Style = (Style)GetStaticResource("DotBoxStyle");
            dotBox.Margin = new Thickness(0);
            dotGrid.Children.Add(dotBox);

            var dotButton = new Button();
            dotButton.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_DotButton_{0}"));
            dotButton.Text = MaterialIcon.Dots;
            dotButton.Style = (Style)GetStaticResource("DotButtonStyle");
            Grid.SetRow(dotButton, 0);
            dotButton.SetBinding(Button.CommandProperty, new Binding("OpenPopUpCommand", source: this));
            dotButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            dotButton.Visual = VisualMarker.Default;

            var popup = new RadPopup();
            popup.SetValue(PopupBase.IsModalProperty, false);
            popup.SetValue(PopupBase.AnimationDurationProperty, 100);
            popup.SetValue(PopupBase.OutsideBackgroundColorProperty, Color.FromHex("#30000000"));
            popup.SetValue(PopupBase.PlacementProperty, PlacementMode.Left);
            popup.SetBinding(PopupBase.IsOpenProperty, new Binding("IsOpenPopup"));

            var popupBorder = new RadBorder
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(5),
                Margin = new Thickness(0, -5, 0, 0)
            };
            popupBorder.SetValue(RadBorder.CornerRadiusProperty, new Thickness(8));

            var gridInnerLayout = new Grid { BackgroundColor = Color.Transparent };

            var popupFrame = new Frame
            {
                HasShadow = true,
                Padding = new Thickness(5),
                VerticalOptions = LayoutOptions.Center,
                Visual = VisualMarker.Material,
                HorizontalOptions = LayoutOptions.End
            };

            var popupGrid = new Grid
            {
                BackgroundColor = Color.White,
                RowSpacing = 0,
                ColumnSpacing = 20
            };
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = 55 });

            var popupBackground = new BoxView { BackgroundColor = Color.Transparent };
            Grid.SetRow(popupBackground, 0);
            popupGrid.Children.Add(popupBackground);

            var radioStack = new StackLayout();
            AutomationProperties.SetIsInAccessibleTree(radioStack, true);
            Grid.SetRow(radioStack, 0);
            radioStack.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ApprovedRadioList", source: this));
            radioStack.Orientation = StackOrientation.Horizontal;
            radioStack.VerticalOptions = LayoutOptions.CenterAndExpand;
            BindableLayout.SetItemTemplate(radioStack, new DataTemplate(LoadApprovedRadioItemTemplate));
            popupGrid.Children.Add(radioStack);

            popupFrame.Content = popupGrid;
            gridInnerLayout.Children.Add(popupFrame);
            popupBorder.Content = gridInnerLayout;
            popup.SetValue(PopupBase.ContentProperty, popupBorder);
            dotButton.SetValue(RadPopup.PopupProperty, popup);
            dotGrid.Children.Add(dotButton);
            statusActionContainer.Children.Add(dotGrid);
            itemGrid.Children.Add(statusActionContainer);
            rootGrid.Children.Add(itemGrid);

            var bottomLine = new BoxView();
            Grid.SetRow(bottomLine, 2);
            bottomLine.Style = (Style)GetStaticResource("LineStyle");
            rootGrid.Children.Add(bottomLine);

            ApprovedCell = this;
            StatusActionGridColumn = statusActionGridColumn;
            LabelCounter = labelCounter;
            WorkStatus = workStatus;
            StatusActionContainer = statusActionContainer;
            statusPopup = popup;
            GridInnerLayout = gridInnerLayout;
            stackList = radioStack;

            Content = rootGrid;
        }
    }
}
