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
        /// Builds the view in code: registers names, adds three label styles to Resources, then
        /// stacks the list and the empty-state label in one grid row.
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
        /// Throws if the key is absent from the application resources.
        /// </summary>
        private static object GetResource(string key)
        {
            return Application.Current.Resources[key];
        }
    }
}
