using FSMobileApp.Extension;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Resources;
using FSMobileApp.Services.Configuration;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : BaseView
    {
        /// <summary>
        /// Holds the last filtered result for whichever list was filtered most recently. It is
        /// shared by both lists and replaced on every filter, never edited in place.
        /// </summary>
        private ObservableCollection<StockingLocation> searchedLocation = new ObservableCollection<StockingLocation>();
        /// <summary>
        /// Initialize a new instance of <see cref="SettingsView"/>
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();
            // Removing this view's subscription before adding it keeps at most one handler per
            // message for this instance.
            MessagingCenter.Unsubscribe<SettingsViewModel, bool>(this, "ClearSearchText");
            // Resets the default-locations search and shows the default list again. Offline, that
            // list is limited to synced locations, the same as on a search.
            MessagingCenter.Subscribe<SettingsViewModel, bool>(this, "ClearSearchText", (sender, arg) =>
            {
                var vm = BindingContext as SettingsViewModel;
                if (vm != null)
                {
                    searchEntry.Text = "";
                    if (!vm.IsInternetAvailable)
                    {
                        // Offline, only locations whose LocationId as text appears in
                        // SyncedLocationIDs are kept, so LocationId 42 is shown only if "42" is
                        // listed. A null LocationList leaves the list with no source.
                        searchedLocation = vm.LocationList?.Where(x=>ViewModelLocator.Resolve<IConfigurationService>().SyncedLocationIDs.Contains(Convert.ToString(x.LocationId))).ToObservableCollection("");
                        // Setting null first makes the ListView rebind even when the new source is
                        // the same collection instance it already shows.
                        ItemsListview.ItemsSource = null;
                        ItemsListview.ItemsSource = searchedLocation;
                        return;
                    }
                    searchEntry.Text = "";
                    ItemsListview.ItemsSource = null;
                    ItemsListview.ItemsSource = vm.LocationList;
                }
            });
            MessagingCenter.Unsubscribe<SettingsViewModel, bool>(this, "ClearOtherLocationsSearchText");
            // Same reset as above, for the other-locations search and list.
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
            // Shows the default list again, limited to synced locations when offline, and empties
            // its search text first.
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
            // Shows the other-locations list again, limited to synced locations when offline, and
            // empties its search text first.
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
            ShowMenuButton.Clicked -= OnShowMenu;
            ShowMenuButton.Clicked += OnShowMenu;
            // Detaching before attaching keeps a single ItemSelected handler on the default list.
            ItemsListview.ItemSelected -= ItemsListview_ItemSelected;
            ItemsListview.ItemSelected += ItemsListview_ItemSelected;
        }

        /// <summary>
        /// On size allocated
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Both inner grids follow the page width on every size change, such as rotation.
            GridInnerLayout.WidthRequest = width;
            GridInnerLayoutOtherLocation.WidthRequest = width;
        }

        /// <summary>
        /// ItemsListview_ItemSelected
        /// </summary>
        private void ItemsListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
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
            // Sent on every appearance, so the last sync time is asked for each time the screen is
            // shown.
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
                if (vm.IsInternetAvailable == false)
                {
                    // Empty or null text shows the whole list (offline, only the synced part) and
                    // hides the clear button.
                    if (!string.IsNullOrEmpty(e?.NewTextValue))
                    {
                        ClearTextBtn.IsVisible = true;
                        // Both sides are upper-cased, so the match ignores case: "north" finds
                        // "Northgate". Offline, the synced-location filter still applies on top of
                        // the text match.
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
                // Offline, both the search and the empty-text reset stay limited to synced
                // locations.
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
            // Returning true consumes the hardware back press, so it does not leave this screen.
            return true;
        }

        #endregion
    }
}
