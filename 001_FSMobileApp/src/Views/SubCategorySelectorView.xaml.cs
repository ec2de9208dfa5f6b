/*
 * Code-behind for a picker page that lists the view model's SyncedLocationList, narrows it by
 * search text and hands each tapped entry to the view model. Text changes, the "ClearSearchText"
 * message and the constructor all reset ItemsListview.ItemsSource, to either a filtered query or
 * the full list. Filter buttons and the hardware back button do no work themselves; they set
 * SelectedIndex or call CancelEditing/BackPressed on the same SubCategorySelectorViewModel. Every
 * handler first checks that BindingContext is that view model and does nothing otherwise.
 */
using FSMobileApp.Models;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using FSMobileApp.Models.Ticket;
using System.Linq;
using Plugin.Permissions.Abstractions;
using Telerik.XamarinForms.DataControls;
using System.Threading.Tasks;
using FSMobileApp.Views.Templates;
using FSMobileApp.Views.Templates.Cells;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms.Xaml;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.ViewModels.Base;
using System;
using FSMobileApp.Services;

namespace FSMobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubCategorySelectorView : BaseView
    {
        int PageSize = 10;
        int SkipItems;

        public SubCategorySelectorView()
        {
            InitializeComponent();
            // Unsubscribing first means this instance is registered for "ClearSearchText" at most
            // once, so the callback is not run twice per message.
            MessagingCenter.Unsubscribe<SubCategorySelectorViewModel, bool>(this, "ClearSearchText");

            MessagingCenter.Subscribe<SubCategorySelectorViewModel, bool>(this, "ClearSearchText", (sender, arg) =>
            {
                var viewModel = BindingContext as SubCategorySelectorViewModel;
                if (viewModel != null)
                {
                    searchEntry.Text = "";
                    // Clearing ItemsSource before reassigning makes the list rebind even when the
                    // same collection reference is given back.
                    ItemsListview.ItemsSource = null;
                    ItemsListview.ItemsSource = viewModel.SyncedLocationList;
                }
            });
            // Removing before adding keeps exactly one ItemSelected subscription on this instance.
            ItemsListview.ItemSelected -= ItemsListview_ItemSelected;
            ItemsListview.ItemSelected += ItemsListview_ItemSelected;

			// Each row of tradeItems is a MaterialCategoryCell whose BindingContext is the row
			// item's Category, wrapped in the Telerik list cell type.
			tradeItems.ItemTemplate = new DataTemplate(() =>
			{
				var cell = new MaterialCategoryCell {AutomationId = "SubCategorySelectorView_MaterialCategoryCell"};
				cell.SetBinding(BindingContextProperty, new Binding("Category"));

				return new ListViewTemplateCell { View = cell };
			});
        }

        private void Button_Clicked(object sender, System.EventArgs e)
        {
            var viewModel = BindingContext as SubCategorySelectorViewModel;
            if (viewModel != null)
            {
                var senderButtonText = ((Button)sender).Text;
                // Formatting with an empty second argument yields the plain caption, so the match
                // is against "All", "Selected Items" or "Frequently Used Items". Text matching
                // none of them leaves SelectedIndex unchanged.
                if (senderButtonText == string.Format("{0}{1}", "All", ""))
                {
                    viewModel.SelectedIndex = 0;
                }
                else if (senderButtonText == string.Format("{0}{1}", "Selected Items", ""))
                {
                    viewModel.SelectedIndex = 1;
                }
                else if (senderButtonText == string.Format("{0}{1}", "Frequently Used Items", ""))
                {
                    viewModel.SelectedIndex = 2;
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Runs on every size allocation (rotation included), so both inner grids follow the
            // page width.
            GridInnerLayoutFilter.WidthRequest = width;
            GridInnerLayoutSycnedLoc.WidthRequest = width;
        }


        void ItemsListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var syncedLocation = e.SelectedItem;

                if (this.BindingContext is SubCategorySelectorViewModel)
                {
                    (this.BindingContext as SubCategorySelectorViewModel).SyncedLocationSelected(syncedLocation);
                }
            }
            ((ListView)sender).SelectedItem = null;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var viewModel = BindingContext as SubCategorySelectorViewModel;
            if (viewModel != null)
            {
                if(!string.IsNullOrEmpty(e?.NewTextValue))
                {
                    ClearTextBtn.IsVisible = true;
                    ItemsListview.ItemsSource = null;
                    // The match is case-insensitive because both sides are upper-cased: typing
                    // "wa" keeps a location named "Warehouse". Where is lazy, so the filter runs
                    // when the list enumerates it. A null SyncedLocationList leaves the list
                    // empty.
                    ItemsListview.ItemsSource = viewModel.SyncedLocationList?.Where(x =>
                        x.Name.ToUpper().Contains(e?.NewTextValue?.ToUpper()));
                }
                else
                {
                    ClearTextBtn.IsVisible = false;
                    ItemsListview.ItemsSource = null;
                    ItemsListview.ItemsSource = viewModel.SyncedLocationList;
                }
            }
        }
        protected override bool OnBackButtonPressed()
        {
            BackToWorkOrder();
            // Returning true stops the platform's default back navigation, leaving the view model
            // to decide. The task is not awaited.
            return true;
        }

        public async Task BackToWorkOrder()
        {
            var context = this.BindingContext as SubCategorySelectorViewModel;
            if (context != null)
            {
                // When ShowSave is true, back cancels editing rather than leaving the page.
                if (context.ShowSave)
                {
                    context.CancelEditing();
                }
                else
                {
                    context.BackPressed();
                }
            }
        }

		/// <summary>
		/// The cell binds to the row item's Item, so its commands must come from elsewhere. They
		/// are bound to the BindingContext of the element named "SubCategory", which is looked up
		/// each time a cell is created.
		/// </summary>
		private DataTemplate CreateMaterialItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var materialCell = new MaterialDetailCell
				{
					AutomationId = "SubCategorySelectorView_MaterialDetailCell",
					IsPriceVisible = false
				};
				// Quantity-on-hand is hidden alongside the price for rows built here.
				materialCell.SetValue(MaterialDetailCell.ShowQOHProperty, false);
				materialCell.SetBinding(BindableObject.BindingContextProperty, new Binding("Item"));

				var subCategory = this.FindByName<Element>("SubCategory");
				materialCell.SetBinding(MaterialDetailCell.TextChangedCommandProperty,
					new Binding("BindingContext.OnTextChangedCommand", source: subCategory));
				materialCell.SetBinding(MaterialDetailCell.ItemTapCommandProperty,
					new Binding("BindingContext.ItemDetailCommand", source: subCategory));

				return new ListViewTemplateCell { View = materialCell };
			});
		}

        void AnnexCategoryHasError_Toggled(object sender, ToggledEventArgs e)
        {
        }
        object GetResource(string key)
        {
            // Page-level resources take precedence over application-level ones with the same key.
            // A key found in neither is not handled here.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds the synced-location row. Row 0 holds the two text lines and row 1 is a one-unit
        /// separator line.
        /// </summary>
        DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemGrid = new Grid
                {
                    BackgroundColor = (Color)GetResource("WhiteColor"),
                    Padding = new Thickness(0),
                    RowSpacing = 0
                };
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                // Selection is drawn from the item's own IsSelected flag, not from list selection,
                // which ItemSelected always clears. When the flag is true the background becomes
                // BlueButtonColor.
                var gridSelectedTrigger = new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                gridSelectedTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = GetResource("BlueButtonColor")
                });
                itemGrid.Triggers.Add(gridSelectedTrigger);

                var textGrid = new Grid
                {
                    RowSpacing = 2,
                    Padding = new Thickness(5, 10),
                    VerticalOptions = LayoutOptions.Center
                };
                textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var nameLabel = new Label
                {
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontSize = (double)GetResource("MediumSize"),
                    TextColor = (Color)GetResource("DarkestGrayColor"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                // With AutomationIndex 3 this gives
                // "SubCategorySelectorView_ItemsListview_Name_3", one distinct id per row.
                nameLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "SubCategorySelectorView_ItemsListview_Name_{0}"));
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                Grid.SetRow(nameLabel, 0);

                // Turns the name white while the row is selected, so it stays readable on the blue
                // background.
                var nameSelectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                nameSelectedTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextColorProperty,
                    Value = GetResource("WhiteColor")
                });
                nameLabel.Triggers.Add(nameSelectedTrigger);
                textGrid.Children.Add(nameLabel);

                var locationTypeLabel = new Label
                {
                    FontSize = (double)GetResource("MidMediumSize"),
                    TextColor = (Color)GetResource("DarkGrayColor"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Same indexed id scheme as the name label, with the LocationType prefix.
                locationTypeLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "SubCategorySelectorView_ItemsListview_LocationType_{0}"));
                locationTypeLabel.SetBinding(Label.TextProperty, new Binding("LocationType"));
                Grid.SetRow(locationTypeLabel, 1);

                var locationTypeSelectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                locationTypeSelectedTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextColorProperty,
                    Value = GetResource("WhiteColor")
                });
                locationTypeLabel.Triggers.Add(locationTypeSelectedTrigger);
                textGrid.Children.Add(locationTypeLabel);

                // No row is set, so the text block sits in row 0, the star-sized row.
                itemGrid.Children.Add(textGrid);

                var separator = new BoxView
                {
                    BackgroundColor = (Color)GetResource("LightGrayColor")
                };
                Grid.SetRow(separator, 1);
                itemGrid.Children.Add(separator);

                var cell = new ViewCell { View = itemGrid };
                // Keeps the row in the accessibility tree, so each location can be reached as one
                // element.
                cell.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                return cell;
            });
        }
    }
}
