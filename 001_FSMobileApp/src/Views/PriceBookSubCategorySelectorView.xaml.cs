/*
 * Code-behind for a price-book subcategory selector page. A bool message named
 * "ShoppingCartDailog" from any ViewModelBase slides a shopping cart panel in or out, and the
 * subscription exists only between OnAppearing and OnDisappearing. Filter button taps become a
 * SelectedIndex on the page's view model. Cell templates for categories and items are built in
 * code. The nested ItemHeaderTemplate builds the item header row by hand, resolving resources and
 * translations through a XAML service provider that needs parentValues set before LoadDataTemplate
 * runs.
 */
using System;
using System.Threading.Tasks;
using FSMobileApp.Helpers;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FSMobileApp.Views.Templates.Cells;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml.Internals;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PriceBookSubCategorySelectorView : BaseView
    {
        public PriceBookSubCategorySelectorView()
        {
            InitializeComponent();
            // Runs the hide branch at construction, so the cart starts 235 units up and invisible
            // instead of covering the page.
            ShoppingCartDailogVisible(false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Unsubscribing first keeps a single handler on this page even if OnAppearing runs
            // again without an OnDisappearing in between.
            MessagingCenter.Unsubscribe<ViewModelBase, bool>(this, "ShoppingCartDailog");
            MessagingCenter.Subscribe<ViewModelBase, bool>(this, "ShoppingCartDailog", (sender, arg) =>
            {
                ShoppingCartDailogVisible(arg);
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<ViewModelBase, bool>(this, "ShoppingCartDailog");
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Passing Weidth to ShoppingCartTemplate
            ShoppingCartContainer.CartWidth = width;
        }
        private void Button_Clicked(object sender, EventArgs e)
        {
            PriceBookSubCategorySelectorViewModel vm = BindingContext as PriceBookSubCategorySelectorViewModel;
            if(vm != null)
            {
                var button = (Button)sender;
                // Matches the buttons' literal captions; for example "Selected Items" sets index
                // 1, and any other caption leaves SelectedIndex unchanged.
                switch (button.Text)
                {
                    case "All":
                        vm.SelectedIndex = 0;
                        break;
                    case "Selected Items":
                        vm.SelectedIndex = 1;
                        break;
                    case "Frequently Used Items":
                        vm.SelectedIndex = 2;
                        break;
                }
            }
        }
        /// <summary>
        /// Order matters in both branches: showing makes the panel visible before sliding it to 0
        /// over 400 ms, and hiding slides it to -235 before hiding the background and, 250 ms
        /// later, the container. Being async void, callers don't wait for the animation to finish.
        /// </summary>
        private async void ShoppingCartDailogVisible(bool flag)
        {
            if (flag)
            {
                ShoppingCartBackground.IsVisible = flag;
                ShoppingCartContainer.IsVisible = flag;
                await ShoppingCartContainer.TranslateTo(0, 0, 400, Easing.SinIn);
            }
            else
            {
                await ShoppingCartContainer.TranslateTo(0, -235, 400, Easing.SinOut);
                ShoppingCartBackground.IsVisible = flag;
                await Task.Delay(250);
                ShoppingCartContainer.IsVisible = flag;
            }
        }

        private DataTemplate CreateCategoryTemplate()
        {
            return new DataTemplate(() =>
            {
                var categoryCell = new MaterialCategoryCell();
                // Each row's cell takes the row object's Category property as its own
                // BindingContext.
                categoryCell.SetBinding(BindableObject.BindingContextProperty, new Binding("Category"));

                return new ListViewTemplateCell { View = categoryCell };
            });
        }

        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var detailCell = new PriceBookSelectorDetailCell();
                detailCell.SetValue(PriceBookSelectorDetailCell.ShowQOHProperty, false);
                detailCell.SetBinding(BindableObject.BindingContextProperty, new Binding("Item"));
                detailCell.IsPriceVisible = true;
                // These commands bind with the PriceBookSubCategory element as source, so
                // BindingContext.X resolves on the page's view model instead of on the row's Item.
                detailCell.SetBinding(PriceBookSelectorDetailCell.TextFocusedCommandProperty,
                    new Binding("BindingContext.OnTextFocusedCommand", source: PriceBookSubCategory));
                detailCell.SetBinding(PriceBookSelectorDetailCell.TextChangedCommandProperty,
                    new Binding("BindingContext.OnTextChangedCommand", source: PriceBookSubCategory));
                detailCell.SetBinding(PriceBookSelectorDetailCell.ItemTappedCommandProperty,
                    new Binding("BindingContext.NavigateToNextPageCommand", source: PriceBookSubCategory));

                return new ListViewTemplateCell { View = detailCell };
            });
        }

    private sealed partial class ItemHeaderTemplate
    {
        internal object[] parentValues;
        internal PriceBookSubCategorySelectorView root;
      /// <summary>
      /// Gives the cell its own name scope and binds the grid's visibility to IsItemHeaderShow on
      /// the row's context. Star widths total 10 (4.8 + 1.4 + 1.4 + 2.4), so after the two 60-unit
      /// edge columns, item info gets 48% of the remaining width and quantity gets 24%.
      /// </summary>
      internal object LoadDataTemplate()
      {
        var cell = new Telerik.XamarinForms.DataControls.ListView.ListViewTemplateCell();
        var nameScope = new NameScope();
        NameScope.SetNameScope(cell, nameScope);

        var grid = new Grid();
        grid.ColumnSpacing = 10;
        grid.BackgroundColor = (Color)ProvideMarkupValue(new StaticResourceExtension { Key = "WhiteColor" }, VisualElement.BackgroundColorProperty, nameScope, grid, cell);
        grid.RowSpacing = 5;
        grid.HeightRequest = 25;
        grid.SetBinding(VisualElement.IsVisibleProperty, "IsItemHeaderShow");
        grid.VerticalOptions = LayoutOptions.Center;
        grid.Padding = new Thickness(0);
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4.8, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.4, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.4, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.4, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

        // Labels fill columns 1 to 4, leaving columns 0 and 5 empty to line up with the
        // fixed-width edges of the item rows.
        grid.Children.Add(CreateHeaderLabel("ItemInfo", TextAlignment.Start, 1, null, grid, cell, nameScope));
        grid.Children.Add(CreateHeaderLabel("QOH_UOM", TextAlignment.Center, 2, null, grid, cell, nameScope));
        grid.Children.Add(CreateHeaderLabel("Price", TextAlignment.Center, 3, null, grid, cell, nameScope));
        grid.Children.Add(CreateHeaderLabel("Quantity", TextAlignment.Center, 4, 40d, grid, cell, nameScope));

        cell.View = grid;
        return cell;
      }

      /// <summary>
      /// The grid and cell are passed only so they join the target chain used to resolve resources;
      /// only the Quantity label gets a fixed WidthRequest.
      /// </summary>
      private Label CreateHeaderLabel(string textKey, TextAlignment horizontalAlignment, int column, double? widthRequest, Grid grid, Cell cell, INameScope nameScope)
      {
        var label = new Label();
        Grid.SetRow(label, 0);
        Grid.SetColumn(label, column);
        label.Text = (string)ProvideMarkupValue(new Extension.TranslateExtension { Text = textKey }, Label.TextProperty, nameScope, label, grid, cell);
        if (widthRequest.HasValue)
          label.WidthRequest = widthRequest.Value;
        label.VerticalTextAlignment = TextAlignment.Center;
        label.HorizontalTextAlignment = horizontalAlignment;
        label.TextColor = (Color)ProvideMarkupValue(new StaticResourceExtension { Key = "GrayColor" }, Label.TextColorProperty, nameScope, label, grid, cell);
        label.FontSize = (double)ProvideMarkupValue(new StaticResourceExtension { Key = "MidMediumSize" }, Label.FontSizeProperty, nameScope, label, grid, cell);
        // Each label also binds to IsItemHeaderShow, so it hides together with the grid when the
        // flag is false.
        label.SetBinding(VisualElement.IsVisibleProperty, "IsItemHeaderShow");
        return label;
      }

      /// <summary>
      /// Builds the provide-value context by hand. For example, targets (label, grid, cell)
      /// followed by two parentValues give a five-entry array ordered from the innermost object
      /// outward. That array, the property and the name scope are registered as both
      /// IProvideValueTarget and IReferenceProvider, so the extension sees the same chain through
      /// either service.
      /// </summary>
      private object ProvideMarkupValue(IMarkupExtension extension, BindableProperty property, INameScope nameScope, params object[] targets)
      {
        var values = new object[targets.Length + parentValues.Length];
        Array.Copy(targets, values, targets.Length);
        Array.Copy(parentValues, 0, values, targets.Length, parentValues.Length);
        var serviceProvider = new XamlServiceProvider();
        var valueTarget = new SimpleValueTargetProvider(values, property, nameScope);
        serviceProvider.Add(typeof(IProvideValueTarget), valueTarget);
        serviceProvider.Add(typeof(IReferenceProvider), valueTarget);
        return extension.ProvideValue(serviceProvider);
      }
    }
    }
}
