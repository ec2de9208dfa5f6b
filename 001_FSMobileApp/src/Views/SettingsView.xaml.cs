/*
 * Drives a settings page that shows stocking locations in two lists, a main list and an "other
 * locations" list, each with its own search entry. Messages from SettingsViewModel clear a search
 * and rebind its list, and typing in an entry filters its list by name. Whenever the view model
 * reports no internet, each list is narrowed to locations whose IDs appear in the configuration
 * service's SyncedLocationIDs. Selecting a row in the main list passes the item to the view
 * model's LocationTapped. The nested LocationRowTemplate builds each row in code and looks up its
 * colours and sizes as named resources.
 */
using FSMobileApp.Extension;
using EvleLio.Extension;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Configuration;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : BaseView
    {
        /// <summary>
        /// Holds the most recently filtered collection. Both lists write to this one field, so
        /// after any filter it belongs to whichever list was filtered last.
        /// </summary>
        private ObservableCollection<StockingLocation> searchedLocation = new ObservableCollection<StockingLocation>();
        /// <summary>
        /// Initialize a new instance of <see cref="SettingsView"/>
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();
            // Each subscription is preceded by an Unsubscribe for the same message and subscriber,
            // so this page instance never ends up with two handlers for one message.
            MessagingCenter.Unsubscribe<SettingsViewModel, bool>(this, "ClearSearchText");
            MessagingCenter.Subscribe<SettingsViewModel, bool>(this, "ClearSearchText", (sender, arg) =>
            {
                var vm = BindingContext as SettingsViewModel;
                if (vm != null)
                {
                    searchEntry.Text = "";
                    // With no internet, only synced locations are shown: a location with
                    // LocationId 42 stays only if the string "42" is in SyncedLocationIDs.
                    if (!vm.IsInternetAvailable)
                    {
                        // The null-conditional covers the whole chain, so a null LocationList
                        // leaves searchedLocation null and the list empty instead of throwing.
                        searchedLocation = vm.LocationList?.Where(x=>ViewModelLocator.Resolve<IConfigurationService>().SyncedLocationIDs.Contains(Convert.ToString(x.LocationId))).ToObservableCollection("");
                        // Clearing ItemsSource before assigning it makes the ListView rebind even
                        // when the same collection reference is assigned again.
                        ItemsListview.ItemsSource = null;
                        ItemsListview.ItemsSource = searchedLocation;
                        return;
                    }
                    searchEntry.Text = "";
                    ItemsListview.ItemsSource = null;
                    // When online, the view model's own collection is bound directly rather than a
                    // filtered copy.
                    ItemsListview.ItemsSource = vm.LocationList;
                }
            });
            MessagingCenter.Unsubscribe<SettingsViewModel, bool>(this, "ClearOtherLocationsSearchText");
            // Handles the same reset for the other-locations entry and list, using
            // OtherLocationList as the source.
            MessagingCenter.Subscribe<SettingsViewModel, bool>(this, "ClearOtherLocationsSearchText", (sender, arg) =>
            {
                var vm = BindingContext as SettingsViewModel;
                if (vm != null)
                {
                    searchEntryOtherLocations.Text = "";
                    if (!vm.IsInternetAvailable)
                    {
                        searchedLocation = vm.OtherLocationList?.Where(x => ViewModelLocator.Resolve<IConfigurationService>().SyncedLocationIDs.Contains(Convert.ToString(x.LocationId))).ToObservableCollection("");
                        ItemsListviewOtherLocations.ItemsSource = null;
                        ItemsListviewOtherLocations.ItemsSource = searchedLocation;
                        return;
                    }
                    ItemsListviewOtherLocations.ItemsSource = null;
                    ItemsListviewOtherLocations.ItemsSource = vm.OtherLocationList;
                }
            });
            MessagingCenter.Unsubscribe<SettingsViewModel, bool>(this, "DefaultSyncedLocationShow");
            // Handles the same reset as ClearSearchText for the main list, run when the view model
            // asks to show its default locations.
            MessagingCenter.Subscribe<SettingsViewModel, bool>(this, "DefaultSyncedLocationShow", (sender, arg) =>
            {
                var vm = BindingContext as SettingsViewModel;
                if (vm != null)
                {
                    searchEntry.Text = "";
                    if (!vm.IsInternetAvailable)
                    {
                        searchedLocation = vm.LocationList?.Where(x => ViewModelLocator.Resolve<IConfigurationService>().SyncedLocationIDs.Contains(Convert.ToString(x.LocationId))).ToObservableCollection("");
                        ItemsListview.ItemsSource = null;
                        ItemsListview.ItemsSource = searchedLocation;
                        return;
                    }
                    ItemsListview.ItemsSource = null;
                    ItemsListview.ItemsSource = vm.LocationList;

                }
            });
            MessagingCenter.Unsubscribe<SettingsViewModel, bool>(this, "OtherSyncedLocationShow");
            // Handles the same reset for the other-locations list, run when the view model asks to
            // show those locations.
            MessagingCenter.Subscribe<SettingsViewModel, bool>(this, "OtherSyncedLocationShow", (sender, arg) =>
            {
                var vm = BindingContext as SettingsViewModel;
                if (vm != null)
                {
                    searchEntryOtherLocations.Text = "";
                    if (!vm.IsInternetAvailable)
                    {
                        searchedLocation = vm.OtherLocationList?.Where(x => ViewModelLocator.Resolve<IConfigurationService>().SyncedLocationIDs.Contains(Convert.ToString(x.LocationId))).ToObservableCollection("");
                        ItemsListviewOtherLocations.ItemsSource = null;
                        ItemsListviewOtherLocations.ItemsSource = searchedLocation;
                        return;
                    }
                    ItemsListviewOtherLocations.ItemsSource = null;
                    ItemsListviewOtherLocations.ItemsSource = vm.OtherLocationList;

                }
            });

            menuLabel = slideMenuLabel;
            // Removing each handler before adding it keeps a handler from being attached twice to
            // the same event.
            ShowMenuButton.Clicked -= OnShowMenu;
            ShowMenuButton.Clicked += OnShowMenu;
            ItemsListview.ItemSelected -= ItemsListview_ItemSelected;
            ItemsListview.ItemSelected += ItemsListview_ItemSelected;
        }

        /// <summary>
        /// On size allocated
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Both inner layouts are stretched to the full width the page receives, so they are
            // resized again on every layout pass, such as after a rotation.
            GridInnerLayout.WidthRequest = width;
            GridInnerLayoutOtherLocation.WidthRequest = width;
        }

        /// <summary>
        /// ItemsListview_ItemSelected
        /// </summary>
        private void ItemsListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Resetting SelectedItem at the end raises ItemSelected again with a null item, and
            // this check makes that second call do nothing.
            if (e.SelectedItem != null)
            {
                var item = e.SelectedItem;
                var vm = BindingContext as SettingsViewModel;
                if (BindingContext is SettingsViewModel)
                {
                    vm.LocationTapped(item);
                }
            }
            ((ListView)sender).SelectedItem = null;
        }

        /// <inheritdoc/>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // On every appearance the page sends this message, with itself as sender and true as
            // the argument, to any subscriber that listens for it.
            MessagingCenter.Send(this, "UpdateLastSyncDateTime", true);
        }

        #region [ SearchBar ]

        /// <summary>
        /// On Text Changes
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var vm = BindingContext as SettingsViewModel;
            if (vm != null)
            {
                // Four cases: offline or online, each with or without search text. Offline results
                // are always limited to synced IDs, and the clear button is shown only while there
                // is text.
                if (vm.IsInternetAvailable == false)
                {
                    if (!string.IsNullOrEmpty(e?.NewTextValue))
                    {
                        ClearTextBtn.IsVisible = true;
                        // Matching ignores case by upper-casing both sides: typing "wa" keeps
                        // "Warehouse 3" because "WAREHOUSE 3" contains "WA".
                        searchedLocation = vm.LocationList?.Where(x => ViewModelLocator.Resolve<IConfigurationService>().SyncedLocationIDs.Contains(Convert.ToString(x.LocationId)) && x.Name.ToUpper().Contains(e?.NewTextValue.ToUpper())).ToObservableCollection("");
                        ItemsListview.ItemsSource = null;
                        ItemsListview.ItemsSource = searchedLocation;
                    }
                    else
                    {
                        ClearTextBtn.IsVisible = false;
                        searchedLocation = vm.LocationList?.Where(x=>ViewModelLocator.Resolve<IConfigurationService>().SyncedLocationIDs.Contains(Convert.ToString(x.LocationId))).ToObservableCollection("");
                        ItemsListview.ItemsSource = null;
                        ItemsListview.ItemsSource = searchedLocation;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(e?.NewTextValue))
                    {
                        ClearTextBtn.IsVisible = true;
                        searchedLocation = vm.LocationList?.Where(x => x.Name.ToUpper().Contains(e?.NewTextValue.ToUpper())).ToObservableCollection("");
                        ItemsListview.ItemsSource = null;
                        ItemsListview.ItemsSource = searchedLocation;
                    }
                    else
                    {
                        ClearTextBtn.IsVisible = false;
                        // With an empty search while online, the full list is copied into a new
                        // collection rather than bound directly.
                        searchedLocation = vm.LocationList.ToObservableCollection("");
                        ItemsListview.ItemsSource = null;
                        ItemsListview.ItemsSource = searchedLocation;
                    }
                }

            }
        }
        
        /// <summary>
        /// On Other Locations Text Changes
        /// </summary>
        private void OnTextChangedOtherLocations(object sender, TextChangedEventArgs e)
        {
            var vm = BindingContext as SettingsViewModel;
            if (vm != null)
            {
                // Mirrors OnTextChanged for the other-locations entry, clear button and list.
                if (vm.IsInternetAvailable == false)
                {
                    if (!string.IsNullOrEmpty(e?.NewTextValue))
                    {
                        ClearTextBtnOtherLocations.IsVisible = true;
                        searchedLocation = vm.OtherLocationList?.Where(x => ViewModelLocator.Resolve<IConfigurationService>().SyncedLocationIDs.Contains(Convert.ToString(x.LocationId)) && x.Name.ToUpper().Contains(e?.NewTextValue.ToUpper())).ToObservableCollection("");
                        ItemsListviewOtherLocations.ItemsSource = null;
                        ItemsListviewOtherLocations.ItemsSource = searchedLocation;
                    }
                    else
                    {
                        ClearTextBtnOtherLocations.IsVisible = false;
                        searchedLocation = vm.OtherLocationList?.Where(x => ViewModelLocator.Resolve<IConfigurationService>().SyncedLocationIDs.Contains(Convert.ToString(x.LocationId))).ToObservableCollection("");
                        ItemsListviewOtherLocations.ItemsSource = null;
                        ItemsListviewOtherLocations.ItemsSource = searchedLocation;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(e?.NewTextValue))
                    {
                        ClearTextBtnOtherLocations.IsVisible = true;
                        searchedLocation = vm.OtherLocationList?.Where(x => x.Name.ToUpper().Contains(e?.NewTextValue.ToUpper())).ToObservableCollection("");
                        ItemsListviewOtherLocations.ItemsSource = null;
                        ItemsListviewOtherLocations.ItemsSource = searchedLocation;
                    }
                    else
                    {
                        ClearTextBtnOtherLocations.IsVisible = false;
                        ItemsListviewOtherLocations.ItemsSource = null;
                        // Unlike the main list, an empty search while online binds
                        // OtherLocationList itself rather than a copy.
                        ItemsListviewOtherLocations.ItemsSource = vm.OtherLocationList;
                    }
                }

            }
        }
        #endregion

        #region [ Overrides ]

        /// <summary>
        /// Called when the Android back button is pressed
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so the page is not popped.
            return true;
        }

        #endregion

		private sealed partial class LocationRowTemplate {
			/// <summary>
			/// Elements searched in array order by FindResource before the application resources
			/// are tried.
			/// </summary>
			internal object[] parentValues;
			internal SettingsView root;
			
			/// <summary>
			/// Builds one row cell: an outer grid with a star-sized content row and a one-unit row
			/// holding a separator line.
			/// </summary>
			internal object LoadDataTemplate() {
				ViewCell cell = new ViewCell();
				// Keeps the cell in the accessibility tree so screen readers and UI tests can
				// reach it.
				cell.SetValue(AutomationProperties.IsInAccessibleTreeProperty, (bool?)(true));

				Grid itemGrid = new Grid();
				itemGrid.BackgroundColor = (Color)FindResource("WhiteColor");
				itemGrid.Padding = new Thickness(0);
				itemGrid.RowSpacing = 0;
				itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

				// While the bound IsSelected matches "True", the row background switches to
				// BlueButtonColor, and the triggers below turn both labels white so they stay
				// readable.
				DataTrigger selectedRowTrigger = new DataTrigger(typeof(Grid));
				selectedRowTrigger.Binding = new Binding("IsSelected");
				selectedRowTrigger.Value = "True";
				selectedRowTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("BlueButtonColor") });
				itemGrid.Triggers.Add(selectedRowTrigger);

				Grid contentGrid = new Grid();
				contentGrid.RowSpacing = 2;
				contentGrid.Padding = new Thickness(5, 10);
				contentGrid.VerticalOptions = LayoutOptions.Center;
				contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				Label nameLabel = new Label();
				// Gives each row a predictable automation ID: an AutomationIndex of 3 yields
				// "SettingsView_Name_3".
				nameLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "SettingsView_Name_{0}"));
				Grid.SetRow(nameLabel, 0);
				// The name wraps at word breaks and is capped at two lines.
				nameLabel.MaxLines = 2;
				nameLabel.LineBreakMode = LineBreakMode.WordWrap;
				nameLabel.FontSize = (double)FindResource("MediumSize");
				nameLabel.TextColor = (Color)FindResource("DarkestGrayColor");
				nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
				nameLabel.VerticalTextAlignment = TextAlignment.Center;

				DataTrigger selectedNameTrigger = new DataTrigger(typeof(Label));
				selectedNameTrigger.Binding = new Binding("IsSelected");
				selectedNameTrigger.Value = "True";
				selectedNameTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("WhiteColor") });
				nameLabel.Triggers.Add(selectedNameTrigger);
				contentGrid.Children.Add(nameLabel);

				Label locationTypeLabel = new Label();
				// Uses the same indexing scheme as the name label, so AutomationIndex 3 yields
				// "SettingsView_LocationType_3".
				locationTypeLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "SettingsView_LocationType_{0}"));
				Grid.SetRow(locationTypeLabel, 1);
				locationTypeLabel.FontSize = (double)FindResource("MidMediumSize");
				locationTypeLabel.TextColor = (Color)FindResource("DarkGrayColor");
				locationTypeLabel.SetBinding(Label.TextProperty, new Binding("LocationType"));
				locationTypeLabel.VerticalTextAlignment = TextAlignment.Center;

				DataTrigger selectedLocationTypeTrigger = new DataTrigger(typeof(Label));
				selectedLocationTypeTrigger.Binding = new Binding("IsSelected");
				selectedLocationTypeTrigger.Value = "True";
				selectedLocationTypeTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("WhiteColor") });
				locationTypeLabel.Triggers.Add(selectedLocationTypeTrigger);
				contentGrid.Children.Add(locationTypeLabel);

				itemGrid.Children.Add(contentGrid);

				// Fills the one-unit second row of the outer grid to draw a divider between rows.
				BoxView separator = new BoxView();
				Grid.SetRow(separator, 1);
				separator.BackgroundColor = (Color)FindResource("LightGrayColor");
				itemGrid.Children.Add(separator);

				cell.View = itemGrid;
				return cell;
			}

			/// <summary>
			/// Returns the first match for the key from the parent elements' resources, then from
			/// Application.Current.Resources. If neither has it, throws KeyNotFoundException, so a
			/// missing key stops the row from being built. Callers cast the result directly, so a
			/// resource of the wrong type throws InvalidCastException.
			/// </summary>
			private object FindResource(string key) {
				if (parentValues != null) {
					foreach (object parent in parentValues) {
						// Entries that are not VisualElements, or that have no resource
						// dictionary, are skipped.
						VisualElement element = parent as VisualElement;
						object value;
						if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value))
							return value;
					}
				}
				object applicationValue;
				// Application resources are only checked when no parent supplied the key.
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out applicationValue))
					return applicationValue;
				throw new KeyNotFoundException("StaticResource not found for key " + key);
			}
		}
    }
}
