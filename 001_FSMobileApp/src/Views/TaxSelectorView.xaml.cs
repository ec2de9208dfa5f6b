/*
 * Builds the tax selection screen's item layouts in code rather than XAML. It defines two list
 * templates: a three-column row of tax code name, rate and amount, and a selectable card for a tax
 * with a radio icon, group rate, name, description and a popup button. Colors and styles come from
 * the page's resources first and then the application's. Each card binds its tap and button
 * commands to the BindingContext of the element named "TaxSelector" and passes the tapped item as
 * the parameter. The inner grid's width follows the page width on every layout pass.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FSMobileApp.Models;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaxSelectorView : BaseView
    {
        public TaxSelectorView()
        {
            InitializeComponent();
        }

        private TaxSelectorView TaxSelector;
        private Telerik.XamarinForms.Primitives.RadPopup popup;
        private Grid GridInnerLayout;
        private CollectionView collectionView;


        /// <summary>
        /// Runs on each size change, so the inner grid's requested width always tracks the page's
        /// current allocated width.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            GridInnerLayout.WidthRequest = width;
        }

        /// <summary>
        /// Each template instance is one row with three star columns in a 4:2:2 ratio. On a
        /// 400-unit row, 10 padding per side and two 25-unit gaps leave 330, split as 165, 82.5 and
        /// 82.5.
        /// </summary>
        private DataTemplate CreateTaxCodeItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10d, 0d),
                    RowSpacing = 0d,
                    ColumnSpacing = 25d
                };
                AutomationProperties.SetIsInAccessibleTree(grid, true);

                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4d, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2d, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2d, GridUnitType.Star) });

                // A null format shows the name unchanged. The rate gets a percent sign, so 7.5
                // shows as "7.5%", and "{0:C}" formats the amount as currency for the current
                // culture.
                grid.Children.Add(CreateTaxCodeLabel("TaxSelectorView_TaxCodes_Name_{0}", "Name", null, 0));
                grid.Children.Add(CreateTaxCodeLabel("TaxSelectorView_TaxCodes_Rate_{0}", "Rate", "{0}%", 1));
                grid.Children.Add(CreateTaxCodeLabel("TaxSelectorView_TaxCodes_Amount_{0}", "Amount", "{0:C}", 2));

                return grid;
            });
        }

        /// <summary>
        /// Builds one single-line label whose text and automation id are both bound against the
        /// item. With AutomationIndex 3 and the name format, the id becomes
        /// "TaxSelectorView_TaxCodes_Name_3".
        /// </summary>
        private Label CreateTaxCodeLabel(string automationIdFormat, string textPath, string textFormat, int column)
        {
            var label = new Label
            {
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = GetGrayColor()
            };
            label.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: automationIdFormat));
            label.SetBinding(Label.TextProperty, new Binding(textPath, stringFormat: textFormat));
            Grid.SetRow(label, 0);
            Grid.SetColumn(label, column);
            return label;
        }

        /// <summary>
        /// Looks up "GrayColor" in the page's resources, then the application's, and returns
        /// Color.Default if neither has a Color under that key. Unlike FindResource, it does not
        /// cast blindly or index a dictionary that may lack the key.
        /// </summary>
        private Color GetGrayColor()
        {
            object value;
            if (Resources != null && Resources.TryGetValue("GrayColor", out value) && value is Color)
            {
                return (Color)value;
            }

            if (Application.Current?.Resources != null
                && Application.Current.Resources.TryGetValue("GrayColor", out value)
                && value is Color)
            {
                return (Color)value;
            }

            return Color.Default;
        }

        /// <summary>
        /// Builds the selectable tax card. A frame wraps a 2x2 grid: the header row holds the radio
        /// icon and group rate, and the body row holds the name, description, dot image and popup
        /// button.
        /// </summary>
        private DataTemplate CreateTaxItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // The named element is the source for the command bindings below. Each command
                // path then resolves against that element's BindingContext rather than the list
                // item, which is the template's own context.
                var taxSelector = this.FindByName<object>("TaxSelector");

                var root = new StackLayout
                {
                    Padding = new Thickness(5)
                };
                AutomationProperties.SetIsInAccessibleTree(root, true);

                var frame = new Frame
                {
                    Padding = new Thickness(1, 1, 0, 1),
                    HasShadow = true,
                    Visual = VisualMarker.Material
                };
                // The frame, its tap recognizer and the inner grid all use the same
                // "TaxList_SelectTaxItemCommand_{n}" automation id.
                frame.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "TaxList_SelectTaxItemCommand_{0}"));

                var frameTap = new TapGestureRecognizer();
                frameTap.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "TaxList_SelectTaxItemCommand_{0}"));
                frameTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectTaxItemCommand", source: taxSelector));
                // The "." path passes the tapped item itself as the command parameter.
                frameTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                frame.GestureRecognizers.Add(frameTap);

                // When IsSelected is true, the card drops its shadow and gets a blue border. These
                // setters are reverted automatically when the condition stops matching.
                var selectedTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter { Property = Frame.HasShadowProperty, Value = false });
                selectedTrigger.Setters.Add(new Setter { Property = Frame.BorderColorProperty, Value = FindResource("BlueColor") });
                frame.Triggers.Add(selectedTrigger);

                // The unselected trigger only re-applies the same padding the frame was created
                // with. The visible unselected state comes from the frame's default shadow and no
                // border.
                var unselectedTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "False"
                };
                unselectedTrigger.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(1, 1, 0, 1) });
                frame.Triggers.Add(unselectedTrigger);

                var grid = new Grid
                {
                    RowSpacing = 2,
                    ColumnSpacing = 0
                };
                grid.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "TaxList_SelectTaxItemCommand_{0}"));

                // The grid gets its own tap recognizer with the same command and parameter as the
                // frame. A tap on the content therefore selects the item whether or not it reaches
                // the frame's recognizer.
                var gridTap = new TapGestureRecognizer();
                gridTap.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "TaxList_SelectTaxItemCommand_{0}"));
                gridTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectTaxItemCommand", source: taxSelector));
                gridTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(gridTap);

                // Rows split 1:3, giving the header a quarter of the card height. The two columns
                // are equal halves.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Without row or column settings, the box sits in row 0, column 0. It is the
                // header background behind the radio icon, and the group tax label paints its own
                // matching background in column 1.
                var headerBackground = new BoxView
                {
                    BackgroundColor = (Color)FindResource("MidLightGrayColor")
                };
                grid.Children.Add(headerBackground);

                // Starts with the unchecked radio glyph in gray. The trigger below swaps in the
                // checked glyph and blue while the item is selected.
                var radioLabel = new Label
                {
                    BackgroundColor = (Color)FindResource("MidLightGrayColor"),
                    Style = (Style)FindResource("MaterialIconLabelStyle"),
                    Text = MaterialIcon.RadioUnChecked,
                    TextColor = (Color)FindResource("GrayColor"),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                radioLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "TaxList_RadioUnchecked_{0}"));
                Grid.SetRow(radioLabel, 0);
                Grid.SetColumn(radioLabel, 0);

                var radioTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                radioTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("BlueColor") });
                radioTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = MaterialIcon.RadioChecked });
                radioLabel.Triggers.Add(radioTrigger);
                grid.Children.Add(radioLabel);

                var groupTaxLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = (Color)FindResource("MidLightGrayColor"),
                    Margin = new Thickness(0, 0, 2, 0),
                    TextColor = (Color)FindResource("GrayColor"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.End
                };
                groupTaxLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "TaxList_GroupTax_{0}"));
                // Shows the group rate with a percent sign, right-aligned in the header's second
                // column, so 12 renders as "12%".
                groupTaxLabel.SetBinding(Label.TextProperty, new Binding("GroupTax", stringFormat: "{0}%"));
                Grid.SetRow(groupTaxLabel, 0);
                Grid.SetColumn(groupTaxLabel, 1);
                grid.Children.Add(groupTaxLabel);

                var detailsLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };
                // No column is set, so the name and description stack in the body's left column
                // only.
                Grid.SetRow(detailsLayout, 1);

                var nameLabel = new Label
                {
                    Margin = new Thickness(10, 0),
                    TextColor = (Color)FindResource("LightSkyBlueColor")
                };
                nameLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "TaxList_GroupTax_Name_{0}"));
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                detailsLayout.Children.Add(nameLabel);

                var descriptionLabel = new Label
                {
                    Margin = new Thickness(10, 0),
                    MaxLines = 3,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)FindResource("GrayColor")
                };
                descriptionLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "TaxList_GroupTax_Description_{0}"));
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
                detailsLayout.Children.Add(descriptionLabel);
                grid.Children.Add(detailsLayout);

                // The dot image and popup button share row 1, column 1. The button is added later,
                // so it sits on top, and its transparent background lets the image show through.
                var dotImage = new Image
                {
                    Source = "DotBg",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start
                };
                dotImage.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "TaxList_DotBg_{0}"));
                Grid.SetRow(dotImage, 1);
                Grid.SetColumn(dotImage, 1);
                grid.Children.Add(dotImage);

                // The button opts out of the Material visual used by the frame and keeps the
                // default renderer. Its 50x50 size gives a touch area at the card's top-right,
                // nudged one unit past the right edge by the negative margin.
                var popUpButton = new Button
                {
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 50,
                    HeightRequest = 50,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 10, -1, 0),
                    VerticalOptions = LayoutOptions.Start,
                    Visual = VisualMarker.Default
                };
                popUpButton.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "TaxList_PopUpButton_{0}"));
                // Like the tap recognizers, PopUpCommand is taken from the named element's
                // BindingContext, and the item is passed as the parameter.
                popUpButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.PopUpCommand", source: taxSelector));
                popUpButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                Grid.SetRow(popUpButton, 1);
                Grid.SetColumn(popUpButton, 1);
                grid.Children.Add(popUpButton);

                frame.Content = grid;
                root.Children.Add(frame);
                return root;
            });
        }

        /// <summary>
        /// Checks the page's resources first, then indexes the application's resources directly. A
        /// key missing from both throws from the dictionary indexer instead of returning null, and
        /// callers cast the result without checking its type.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
