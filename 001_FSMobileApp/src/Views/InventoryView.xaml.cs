/*
 * Builds the inventory screen in code rather than from XAML markup. InitializeComponent registers
 * the view's names, adds three label styles to the view's Resources and places two children in the
 * single star row of one grid: a RadListView bound to MaterialAssociatesList and a centred "no
 * material associates" label. Both bind to IsInventoryShow, the label through the InverseBool
 * converter, so only one is visible at a time. Each list item comes from
 * LoadMaterialAssociateTemplate, which nests one row per stocking location built by
 * LoadLocationStockTemplate.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FSMobileApp.Extension;
using FSMobileApp.ViewModels;
using FSMobileApp.Views.Templates;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms.Internals;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using FSMobileApp.Models;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryView : ContentView
    {
        #region Events
        public InventoryView()
        {
            // Loads the XAML layout; without this call the view renders empty.
            // Builds the controls declared in the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// The three styles must be in Resources before any template runs, because every template
        /// helper looks them up by key. Registering "Inventory" and "listView" in the name scope
        /// lets them be found by name, as XAML-declared elements would be. The swipe threshold is
        /// set to 50 and the empty-state text is translated once, when the view is built.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("Inventory", this);
            if (StyleId == null)
            {
                StyleId = "Inventory";
            }

            var listDescLabelStyle = new Style(typeof(Label));
            listDescLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = GetResource("MidMediumSize") });
            listDescLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetResource("DarkestGrayColor") });
            listDescLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            listDescLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            Resources.Add("ListDescLabelStyle", listDescLabelStyle);

            var expandTabHeaderStyle = new Style(typeof(Label));
            expandTabHeaderStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = GetResource("MediumSize") });
            expandTabHeaderStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetResource("GrayColor") });
            expandTabHeaderStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetResource("MenuBackgroundColor") });
            Resources.Add("ExpandTabHeaderStyle", expandTabHeaderStyle);

            var otherLocListRowStyle = new Style(typeof(Label));
            otherLocListRowStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = GetResource("MediumSize") });
            otherLocListRowStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetResource("GrayColor") });
            Resources.Add("OtherLocListRowStyle", otherLocListRowStyle);

            var grid = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var materialsList = new RadListView
            {
                AutomationId = "InventoryView_MaterialAssociatesList",
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 10)
            };
            nameScope.RegisterName("listView", materialsList);
            if (materialsList.StyleId == null)
            {
                materialsList.StyleId = "listView";
            }
            Inventory = this;
            listView = materialsList;

            AutomationProperties.SetIsInAccessibleTree(materialsList, true);
            materialsList.SetBinding(VisualElement.IsVisibleProperty, "IsInventoryShow");
            materialsList.SetBinding(RadListView.ItemsSourceProperty, "MaterialAssociatesList");
            materialsList.SetValue(RadListView.SwipeThresholdProperty, 50d);
            materialsList.ItemTemplate = new DataTemplate(LoadMaterialAssociateTemplate);
            grid.Children.Add(materialsList);

            var noMaterialsLabel = new Label
            {
                AutomationId = "InventoryView_NoMaterialAssociates"
            };
            noMaterialsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsInventoryShow", converter: (IValueConverter)GetResource("InverseBool")));
            noMaterialsLabel.Text = (string)new TranslateExtension { Text = "NoMaterialAssociates" }.ProvideValue(null);
            noMaterialsLabel.FontSize = (double)GetResource("BigSize");
            noMaterialsLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            noMaterialsLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            noMaterialsLabel.TextColor = (Color)GetResource("DarkestGrayColor");
            grid.Children.Add(noMaterialsLabel);

            Content = grid;
        }

        /// <summary>
        /// Reads the application-level dictionary, not this view's Resources, so keys such as
        /// MidMediumSize or InverseBool must be defined on the Application; the casts at the call
        /// sites assume each entry already has the matching type.
        /// </summary>
        private static object GetResource(string key)
        {
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Both fields are filled inside InitializeComponent; listView is the materials
        /// RadListView, and Inventory refers back to this view.
        /// </summary>
        private InventoryView Inventory;
        private RadListView listView;

        /// <summary>
        /// One material associate: its item number and description above the stock held at each
        /// stocking location, one row per location with name, quantity on hand and unit (NA for
        /// both where the stock sits at the default location).
        /// </summary>
        private object LoadMaterialAssociateTemplate()
        {
            var layout = new StackLayout { Padding = new Thickness(10, 5), Spacing = 0 };

            var itemNumberLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Resources["ListDescLabelStyle"]
            };
            itemNumberLabel.SetBinding(Label.TextProperty, "ItemNo");
            layout.Children.Add(itemNumberLabel);

            var descriptionLabel = new Label { Style = (Style)Resources["ListDescLabelStyle"] };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            layout.Children.Add(descriptionLabel);

            // The 6:1:3 star columns match the location rows so headers line up with their values;
            // at 300 units wide that gives 180, 30 and 90.
            var headerGrid = new Grid { Padding = new Thickness(10) };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            headerGrid.Children.Add(CreateStockHeader("LocationNameTitle", TextAlignment.Start, 0));
            headerGrid.Children.Add(CreateStockHeader("QOH", TextAlignment.Center, 1));
            headerGrid.Children.Add(CreateStockHeader("UOM", TextAlignment.Center, 2));
            layout.Children.Add(headerGrid);

            var stockLayout = new StackLayout { Spacing = 0 };
            // Each element of the item's LocationStockInfo becomes one row; an empty collection
            // leaves only the header grid showing.
            stockLayout.SetBinding(BindableLayout.ItemsSourceProperty, "LocationStockInfo");
            BindableLayout.SetItemTemplate(stockLayout, new DataTemplate(LoadLocationStockTemplate));
            layout.Children.Add(stockLayout);

            return new ListViewTemplateCell { View = layout };
        }

        /// <summary>
        /// The header text is resolved through TranslateExtension when the template is built, so it
        /// does not follow later language changes.
        /// </summary>
        private Label CreateStockHeader(string textKey, TextAlignment alignment, int column)
        {
            var header = new Label
            {
                Text = (string)new TranslateExtension { Text = textKey }.ProvideValue(null),
                HorizontalTextAlignment = alignment,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)Resources["ExpandTabHeaderStyle"]
            };
            Grid.SetColumn(header, column);
            return header;
        }

        /// <summary>
        /// One stocking location of a material associate, as laid out in InventoryView.xaml.
        /// </summary>
        private object LoadLocationStockTemplate()
        {
            var grid = new Grid { Padding = new Thickness(10) };
            // Each location row takes its own background colour from its BGColor property.
            grid.SetBinding(VisualElement.BackgroundColorProperty, "BGColor");
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            // Rows have a fixed height of 40, whatever the label text size.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            var nameLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)Resources["OtherLocListRowStyle"]
            };
            // AutomationId is formatted from the row's AutomationIndex, so index 3 gives
            // "MaterialAssociatesList_OL_LocationStockInfo_Name_3".
            nameLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "MaterialAssociatesList_OL_LocationStockInfo_Name_{0}"));
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);

            // F0 shows the quantity with no decimals, rounded, so 12.6 shows as 13.
            var qohLabel = CreateStockValueLabel("MaterialAssociatesList_OL_LocationStockInfo_QOH_{0}", new Binding("QOH", stringFormat: "{0:F0}"), 1);
            grid.Children.Add(qohLabel);

            var uomLabel = CreateStockValueLabel("MaterialAssociatesList_OL_LocationStockInfo_UOMCode_{0}", new Binding("UOM.Code"), 2);
            grid.Children.Add(uomLabel);

            return grid;
        }

        /// <summary>
        /// Builds a centred value cell in the given column, with the same AutomationIndex-based
        /// AutomationId scheme as the name label.
        /// </summary>
        private Label CreateStockValueLabel(string automationIdFormat, Binding textBinding, int column)
        {
            var label = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)Resources["OtherLocListRowStyle"]
            };
            label.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: automationIdFormat));
            label.SetBinding(Label.TextProperty, textBinding);
            Grid.SetColumn(label, column);

            // Stock held at the default location shows NA instead of its figures.
            var defaultLocationTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsInvExistAtDefaultLoc"),
                Value = "True"
            };
            // While the trigger's condition holds, its setter overrides the bound text; when it no
            // longer holds, the bound value shows again.
            defaultLocationTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "NA" });
            label.Triggers.Add(defaultLocationTrigger);
            return label;
        }
    }
}
