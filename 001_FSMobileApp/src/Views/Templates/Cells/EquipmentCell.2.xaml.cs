using FSMobileApp.Enum;
using FSMobileApp.Models;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates.Cells
{
    public partial class EquipmentCell : ContentView
    {
        /// <summary>
        /// Binding source for OpenPopUpCommand and RowActionsRadioList, which are read from this
        /// cell rather than the row item. It is assigned first in InitializeComponent, before those
        /// bindings are built.
        /// </summary>
        private EquipmentCell EquipmentsCell;
        private ColumnDefinition StatusActionGridColumn;
        private Label WorkStatus;
        private StackLayout StatusActionContainer;
        private RadPopup statusPopup;
        private Grid GridInnerLayout;
        private StackLayout stackList;

        public EquipmentCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The indexer throws if the key is missing from application resources.
        /// </summary>
        private static object AppResource(string key)
        {
            return Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            EquipmentsCell = this;

            var expanderLabelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = AppResource("MidMediumSize") },
                    new Setter { Property = Label.TextColorProperty, Value = AppResource("BlackColor") },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold }
                }
            };

            var lineStyle = new Style(typeof(BoxView))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(-15, 0) },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = AppResource("SkyBlueColor") }
                }
            };

            var iconStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = AppResource("BigSize") },
                    new Setter { Property = Label.TextColorProperty, Value = AppResource("BlueColor") },
                    new Setter { Property = Label.FontFamilyProperty, Value = AppResource("MaterialIcon") },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            };

            Resources = new ResourceDictionary();
            Resources.Add("ExpanderLabelStyle", expanderLabelStyle);
            Resources.Add("LineStyle", lineStyle);
            Resources.Add("IconStyle", iconStyle);

            BackgroundColor = (Color)AppResource("WhiteColor");

            var rootGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            var topLine = new BoxView { Style = lineStyle };
            Grid.SetRow(topLine, 0);
            rootGrid.Children.Add(topLine);

            var contentGrid = new Grid
            {
                ColumnSpacing = 10,
                Padding = new Thickness(20, 5, 0, 5)
            };
            Grid.SetRow(contentGrid, 1);
            StatusActionGridColumn = new ColumnDefinition { Width = new GridLength(40) };
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            contentGrid.ColumnDefinitions.Add(StatusActionGridColumn);

            var nameStack = new StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(nameStack, 0);

            var manufacturerLabel = new Label
            {
                FontSize = (double)AppResource("MidMediumSize"),
                Style = expanderLabelStyle,
                TextColor = (Color)AppResource("GrayTextColor"),
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center
            };
            manufacturerLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EC_Manufacturer_{0}"));
            manufacturerLabel.SetBinding(Label.TextProperty, new Binding("ManufacturerName"));
            nameStack.Children.Add(manufacturerLabel);

            var modelLabel = new Label
            {
                FontSize = (double)AppResource("MediumSize"),
                Style = expanderLabelStyle,
                TextColor = (Color)AppResource("BlueColor"),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center
            };
            modelLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EC_Model_{0}"));
            modelLabel.SetBinding(Label.TextProperty, new Binding("ModelNumber"));
            nameStack.Children.Add(modelLabel);

            contentGrid.Children.Add(nameStack);

            var categoryLabel = new Label
            {
                FontSize = (double)AppResource("MidMediumSize"),
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)AppResource("GrayTextColor"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            categoryLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EC_Category_{0}"));
            Grid.SetColumn(categoryLabel, 1);
            categoryLabel.SetBinding(Label.TextProperty, new Binding("EquipmentCategoryType"));
            contentGrid.Children.Add(categoryLabel);

            var serialLabel = new Label
            {
                Style = expanderLabelStyle,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 250,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center
            };
            serialLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EC_Serial_{0}"));
            Grid.SetColumn(serialLabel, 2);
            serialLabel.SetBinding(Label.TextProperty, new Binding("SerialNumber"));
            contentGrid.Children.Add(serialLabel);

            WorkStatus = new Label
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = MaterialIcon.Link,
                Style = (Style)AppResource("MaterialIconLabelStyle"),
                TextColor = (Color)AppResource("BlueColor"),
                FontSize = (double)AppResource("ExtraBigSize"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            WorkStatus.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EC_LinkIcon_{0}"));
            Grid.SetColumn(WorkStatus, 3);
            WorkStatus.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsPreviouslyLinked"),
                Value = "True",
                Setters =
                {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
                }
            });
            contentGrid.Children.Add(WorkStatus);

            StatusActionContainer = new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, -28, 0),
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(StatusActionContainer, 4);

            var dotsGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            dotsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var dotBox = new BoxView
            {
                BackgroundColor = (Color)AppResource("LightGrayColor"),
                Style = (Style)AppResource("DotBoxStyle"),
                Margin = new Thickness(0)
            };
            Grid.SetRow(dotBox, 0);
            dotsGrid.Children.Add(dotBox);

            var dotsButton = new Button
            {
                Text = MaterialIcon.Dots,
                Style = (Style)AppResource("DotButtonStyle"),
                Visual = VisualMarker.Default
            };
            dotsButton.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EC_DotsBtn_{0}"));
            Grid.SetRow(dotsButton, 0);
            dotsButton.SetBinding(Button.CommandProperty, new Binding("OpenPopUpCommand", source: EquipmentsCell));
            dotsButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

            statusPopup = new RadPopup
            {
                IsModal = false,
                AnimationDuration = 100,
                OutsideBackgroundColor = Color.FromHex("#30000000"),
                Placement = PlacementMode.Bottom
            };
            statusPopup.SetBinding(PopupBase.IsOpenProperty, new Binding("IsOpenPopup"));

            var popupBorder = new RadBorder
            {
                CornerRadius = new Thickness(8),
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(5),
                Margin = new Thickness(0, -12, 0, 0)
            };

            GridInnerLayout = new Grid
            {
                BackgroundColor = Color.Transparent
            };

            var popupFrame = new Frame
            {
                HasShadow = true,
                Padding = new Thickness(5),
                VerticalOptions = LayoutOptions.Center,
                Visual = VisualMarker.Material,
                HorizontalOptions = LayoutOptions.End,
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(30, 0) : new Thickness(0)
            };

            var actionsGrid = new Grid
            {
                BackgroundColor = Color.White,
                RowSpacing = 0,
                ColumnSpacing = 20
            };
            actionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55) });

            var actionsBackground = new BoxView
            {
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(actionsBackground, 0);
            actionsGrid.Children.Add(actionsBackground);

            stackList = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            AutomationProperties.SetIsInAccessibleTree(stackList, true);
            Grid.SetRow(stackList, 0);
            stackList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("RowActionsRadioList", source: EquipmentsCell));
            BindableLayout.SetItemTemplate(stackList, new DataTemplate(CreateRowActionTemplate));
            actionsGrid.Children.Add(stackList);

            popupFrame.Content = actionsGrid;
            GridInnerLayout.Children.Add(popupFrame);
            popupBorder.Content = GridInnerLayout;
            statusPopup.Content = popupBorder;
            dotsButton.SetValue(RadPopup.PopupProperty, statusPopup);
            dotsGrid.Children.Add(dotsButton);
            StatusActionContainer.Children.Add(dotsGrid);
            contentGrid.Children.Add(StatusActionContainer);
            rootGrid.Children.Add(contentGrid);

            var bottomLine = new BoxView { Style = lineStyle };
            Grid.SetRow(bottomLine, 2);
            rootGrid.Children.Add(bottomLine);

            Content = rootGrid;
        }
    }
}
