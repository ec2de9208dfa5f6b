/*
 * Backs the settings screen: it shows the signed-in user's details and the last sync time, and
 * lets the user choose one default stocking location plus any number of other locations to sync.
 * Initialize fills the display properties and both location lists from
 * ConfigurationService.UserInfo and the comma-joined IDs saved in SettingsService. Location taps
 * and the other-locations popup change only the pending state: TempLocationStockItem, the
 * IsSelected flags and SelectedOtherlocationsId. SaveSelectedLocation writes that state into
 * UserInfo and both services and may open the sync screen, while CancelSelectedLocation restores
 * the state captured at Initialize or at the last save. Counter fields stop a handler from running
 * again while an earlier tap is still awaiting a dialog or navigation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp.Extension;
using FSMobileApp.Models;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using EvleLio.Utils;
using EvleLio.Extension;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FSMobileApp.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        #region -- Public / private properties --

        /// <summary>
        /// Default location as of Initialize or the last save; Cancel and ResetOtherLocations
        /// rebuild the screen around it.
        /// </summary>
        StockingLocation InitialLocationStockItem;
        /// <summary>
        /// Tap guards: each is 0 when its handler is idle and 1 while it runs, and every exit path
        /// of that handler sets it back to 0.
        /// </summary>
        int saveTaps;
        int cancelTaps;
        int defaultLocTaps;
        int otherLocTaps;
        /// <summary>
        /// ID of the committed default location; LocationTapped compares a tapped location's ID
        /// with it to decide whether to offer Cancel.
        /// </summary>
        Guid? previousLocationID = null;
        /// <summary>
        /// Follows the last tapped location ID; Cancel resets it to the committed ID.
        /// </summary>
        Guid? previousLocationIDOutsideClickPopup = null;
        String firstName;
        public String FirstName
        {
            get => firstName;
            set
            {
                firstName = value;
                RaisePropertyChanged(() => FirstName);
            }
        }

        String lastName;
        public String LastName
        {
            get => lastName;
            set
            {
                lastName = value;
                RaisePropertyChanged(() => LastName);
            }
        }

        String username;
        public String Username
        {
            get => username;
            set
            {
                username = value;
                RaisePropertyChanged(() => Username);
            }
        }

        String company;
        public String Company
        {
            get => company;
            set
            {
                company = value;
                RaisePropertyChanged(() => Company);
            }
        }

        String lastSyncDateTime;
        public String LastSyncDateTime
        {
            get => lastSyncDateTime;
            set
            {
                lastSyncDateTime = value;
                RaisePropertyChanged(() => LastSyncDateTime);
            }
        }

        String selectedLocationName;
        public String SelectedLocationName
        {
            get => selectedLocationName;
            set
            {
                selectedLocationName = value;
                RaisePropertyChanged(() => SelectedLocationName);
            }
        }

        String applyButtonTitle;
        public String ApplyButtonTitle
        {
            get => applyButtonTitle;
            set
            {
                applyButtonTitle = value;
                RaisePropertyChanged(() => ApplyButtonTitle);
            }
        }

        StockingLocation tempLocationStockItem;
        public StockingLocation TempLocationStockItem
        {
            get => tempLocationStockItem;
            set
            {
                tempLocationStockItem = value;
                RaisePropertyChanged(() => TempLocationStockItem);
            }
        }
        /// <summary>
        /// Marks unsaved changes: set by tapping a different default location or by changing the
        /// other-location selection, and cleared only by Save or Cancel.
        /// </summary>
        bool IsHeaderVisible = false;
        ObservableCollection<StockingLocation> locationList;
        public ObservableCollection<StockingLocation> LocationList
        {
            get => locationList;
            set
            {
                locationList = value;
                // Every assignment numbers the new collection's items 0, 1, 2… in their current
                // order; a null collection is skipped by the null-conditional.
                int automationIndex = 0;
                LocationList?.ForEach(x => x.AutomationIndex = automationIndex++);
                RaisePropertyChanged(() => LocationList);
            }
        }

        ObservableCollection<StockingLocation> otherLocationList;
        public ObservableCollection<StockingLocation> OtherLocationList
        {
            get => otherLocationList;
            set
            {
                otherLocationList = value;
                RaisePropertyChanged(() => OtherLocationList);
            }
        }

        bool openPopup;
        public bool OpenPopup
        {
            get => openPopup;
            set
            {
                openPopup = value;
                RaisePropertyChanged(() => OpenPopup);
            }
        }

        bool showCancel;
        public bool ShowCancel
        {
            get => showCancel;
            set
            {
                showCancel = value;
                RaisePropertyChanged(() => ShowCancel);
            }
        }

        int? rowheight;
        public int? RowHeight
        {
            get => rowheight;
            set
            {
                rowheight = value;
                RaisePropertyChanged(() => RowHeight);
            }
        }

        bool showBackTitle;
        public bool ShowBackTitle
        {
            get => showBackTitle;
            set
            {
                showBackTitle = value;
                RaisePropertyChanged(() => ShowBackTitle);
            }
        }

        string _navBackTitle;
        public string NavBackTitle
        {
            get => _navBackTitle;
            set
            {
                _navBackTitle = value;
                RaisePropertyChanged(() => NavBackTitle);
            }
        }

        bool initUserSetting;
        public bool InitUserSetting
        {
            get => initUserSetting;
            set
            {
                initUserSetting = value;
                RaisePropertyChanged(() => InitUserSetting);
            }
        }

        String selectedOtherLocationName;
        public String SelectedOtherLocationName
        {
            get => selectedOtherLocationName;
            set
            {
                selectedOtherLocationName = value;
                RaisePropertyChanged(() => SelectedOtherLocationName);
            }
        }

        String tempSelectedOtherLocationName;
        public String TempSelectedOtherLocationName
        {
            get => tempSelectedOtherLocationName;
            set
            {
                tempSelectedOtherLocationName = value;
                RaisePropertyChanged(() => TempSelectedOtherLocationName);
            }
        }

        bool openOtherLocationsPopup;
        public bool OpenOtherLocationsPopup
        {
            get => openOtherLocationsPopup;
            set
            {
                openOtherLocationsPopup = value;
                RaisePropertyChanged(() => OpenOtherLocationsPopup);
            }
        }
        /// <summary>
        /// Set when Apply adds an ID that was not already committed, so Save treats the sync set as
        /// changed and does not skip the sync navigation.
        /// </summary>
        bool newOtherlocationAdded;
        #endregion
        #region -- Command properties --

        /// <summary>
        /// Each read of a command property builds a new Command; repeat taps are blocked by the
        /// counter fields, not by CanExecute.
        /// </summary>
        public ICommand PopUpCommand => new Command(() =>
        {
            OpenLocationPopup();
        });

        public ICommand CancelCommand => new Command(() =>
        {
            CancelSelectedLocation();
        });

        /// <summary>
        /// The async lambda is awaited inside the Command, so any exception from
        /// SaveSelectedLocation surfaces through the Command's async void handler.
        /// </summary>
        public ICommand SaveCommand => new Command(async () =>
        {
            await SaveSelectedLocation();
        });

        public ICommand InitiateSyncCommand => new Command(async () =>
        {
            await InitiateSyncProcess();
        });

        public ICommand CloseCommand => new Command(() =>
        {
            CloseClicked();
        });

        public ICommand ClearTextCommand => new Command(() =>
        {
            ClearTextClicked();
        });

        public ICommand OtherLocationPopUpCommand => new Command(() =>
        {
            OtherLocationOpenPopup();
        });

        public ICommand ClearTextOtherLocationsCommand => new Command(() =>
        {
            ClearTextOtherLocationsClicked();
        });

        public ICommand ApplyOtherLocationsCommand => new Command(() =>
        {
            ApplySelectedOtherLocations();
        });

        public ICommand CloseOtherLocationsPopupCommand => new Command(() =>
        {
            CloseOtherLocationsClicked();
        });

        #endregion

        #region -- Overrides --

        /// <summary>
        /// Guard for InitiateSyncProcess, used the same way as the other tap counters.
        /// </summary>
        int click;
        public override async Task Initialize(object navigationData)
        {
            // Zeroes every guard so each handler starts idle on this screen.
            saveTaps = cancelTaps = defaultLocTaps = otherLocTaps = 0;
            // Passing the string "InitUserSettings" marks first-time setup, which blocks an
            // offline Save and sends Save to sync with that same argument.
            InitUserSetting = Convert.ToString(navigationData) == "InitUserSettings";
            FirstName = Convert.ToString(ConfigurationService.UserInfo?.FirstName);
            LastName = Convert.ToString(ConfigurationService.UserInfo?.LastName);
            Username = Convert.ToString(ConfigurationService.UserInfo?.UserName);
            Company = Convert.ToString(ConfigurationService.UserInfo?.Company?.CompanyName);

            // Sorted by name; the result is null if UserInfo or its Locations is null.
            LocationList = ConfigurationService.UserInfo?.Locations?.OrderBy(Item => Item.Name).ToObservableCollection();
            if (ConfigurationService.UserInfo?.SelectedLocation != null)
            {
                ConfigurationService.UserInfo.SelectedLocation.IsSelected = true;
            }
            // Gives "Name (Type) " with a trailing space, e.g. "Main (Van) "; with no selected
            // location this becomes " () ".
            SelectedLocationName = ConfigurationService.UserInfo?.SelectedLocation?.Name + " (" + ConfigurationService.UserInfo?.SelectedLocation?.LocationType + ") " ;
            TempLocationStockItem = ConfigurationService.UserInfo?.SelectedLocation;
            // The pending, committed and last-tapped values all start from the same selected
            // location.
            InitialLocationStockItem = ConfigurationService.UserInfo?.SelectedLocation;
            previousLocationID = ConfigurationService.UserInfo?.SelectedLocation?.ID;
            previousLocationIDOutsideClickPopup  = ConfigurationService.UserInfo?.SelectedLocation?.ID;

            // UserInfo is dereferenced without a null check here, and the list is created so the
            // later Exists and Add calls have something to work on.
            if (ConfigurationService.UserInfo.SyncedLocations == null)
            {
                ConfigurationService.UserInfo.SyncedLocations = new List<StockingLocation>();
            }
            if (OtherLocationList == null)
            {
                OtherLocationList = new ObservableCollection<StockingLocation>();
            }
            // Every location except the current default becomes an entry in the other list; the
            // default is matched by comparing LocationId with the selected location's ID.
            ConfigurationService?.UserInfo?.Locations.ForEach(obj =>
            {
                if (obj.LocationId != previousLocationID)
                {
                    OtherLocationList.Add(Utility.GetStockingLocationsModel(obj));
                }
            });
            // Re-sorting by name yields a new collection, so the view gets one change notification
            // for the whole list.
            OtherLocationList = OtherLocationList?.OrderBy(Item => Item.Name).ToObservableCollection();
            // SyncedLocationIDs holds comma-joined IDs; each entry is matched by a substring test
            // of its ID text against that whole string.
            if (!String.IsNullOrEmpty(SettingsService.SyncedLocationIDs))
            {
                ConfigurationService.SyncedLocationIDs = SettingsService.SyncedLocationIDs;
                int automationIndex = 0;
                OtherLocationList?.ForEach(obj =>
                {
                    // Entries are numbered in sorted order, since this loop runs after the sort
                    // above.
                    obj.AutomationIndex = automationIndex++;
                    if (ConfigurationService.SyncedLocationIDs.Contains(Convert.ToString(obj.ID)))
                    {
                        obj.IsSelected = true;
                        if (String.IsNullOrEmpty(TempSelectedOtherLocationName))
                        {
                            // The first match starts the summary, e.g. "A (X) "; later matches
                            // append ", B (Y) ", giving "A (X) , B (Y) ".
                            TempSelectedOtherLocationName = obj.Name + " (" + obj?.LocationType + ") ";
                        }
                        else
                        {
                            TempSelectedOtherLocationName = TempSelectedOtherLocationName + ", " + obj.Name + " (" + obj?.LocationType + ") ";
                        }
                        // Records the selection as committed; Apply and Close compare the popup's
                        // flags with this list.
                        SelectedOtherlocationsId.Add(obj.LocationId);
                        // Adds the entry to SyncedLocations only when no entry with that
                        // LocationId is already there.
                        if (!ConfigurationService.UserInfo.SyncedLocations.Exists(x => x.LocationId == obj.LocationId))
                        {
                            ConfigurationService.UserInfo.SyncedLocations.Add(obj);
                        }
                    }
                });
            }
            SelectedOtherLocationName = TempSelectedOtherLocationName;
            ApplyButtonTitle = AppResources.ApplyTitle;
            ShowBackTitle = true;
            await UpdateLastSyncDateTime();
            // Unsubscribing first means repeated Initialize calls leave just one handler
            // registered for this instance.
            MessagingCenter.Unsubscribe<SettingsView, Boolean>(this, "UpdateLastSyncDateTime");
            MessagingCenter.Subscribe<SettingsView, Boolean>(this, "UpdateLastSyncDateTime", async (sender, arg) =>
            {
                // Only a true argument triggers a reload of the last-sync label.
                if (arg)
                {
                    await UpdateLastSyncDateTime();
                }
            });
            // The base class is initialized only after every property above has been set.
            await base.Initialize(navigationData);
        }
        #endregion   
        #region -- Private helpers --
        /// <summary>
        /// LocationIds of the other locations that are committed; the popup's IsSelected flags can
        /// differ from this until Apply or Close.
        /// </summary>
        List<Guid> SelectedOtherlocationsId = new List<Guid>();
        async void OpenLocationPopup()
        {
            // Ignores a tap while an earlier one is still waiting on the offline alert.
            if (defaultLocTaps == 0)
                defaultLocTaps++;
            else
                return;

            LoggerService.ACTrackEvent(SETTINGS, "Open Location Popup", null);
            // Offline with no synced locations, the popup stays shut; a null SyncedLocations makes
            // the comparison false, so the popup opens.
            if (!IsInternetAvailable)
            {
                if (ConfigurationService?.UserInfo?.SyncedLocations?.Count == 0)
                {
                    await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
                    defaultLocTaps = 0;
                    return;
                }
            }
            // Sends the value from before the toggle below.
            MessagingCenter.Send(this, "DefaultSyncedLocationShow", openPopup);
            OpenPopup = !OpenPopup;
            defaultLocTaps = 0;
        }

        /// <summary>
        /// Makes a tapped entry the pending default. If the other-locations list has entries, the
        /// tapped location is removed from it, the earlier default is added back, and the summary
        /// is rebuilt.
        /// </summary>
        public async void LocationTapped(object item)
        {
            if (item != null)
            {
                StockingLocation location = item as StockingLocation;
                if (location != null)
                {
                    // Offline, only locations already in SyncedLocations may be picked; any other
                    // tap gets an alert and changes nothing.
                    if (!IsInternetAvailable && ConfigurationService?.UserInfo?.SyncedLocations?.FirstOrDefault(x => x.LocationId == location.LocationId) == null)
                    {
                        await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
                        return;
                    }
                    else
                    {
                        // Example: with default A and others B and C, tapping B removes B from the
                        // other list and its committed ID, and adds A back.
                        if (OtherLocationList?.Count > 0)
                        {
                            // The other list is searched by its LocationId against the tapped
                            // location's ID, the same key pairing Initialize uses.
                            var item2 = OtherLocationList?.FirstOrDefault(x => x.LocationId == location.ID);
                            if (item2 != null)
                            {
                                OtherLocationList?.Remove(item2);
                                if (SelectedOtherlocationsId.Contains(item2.LocationId))
                                {
                                    SelectedOtherlocationsId.Remove(item2.LocationId);
                                }
                            }
                            ConfigurationService?.UserInfo?.Locations.ForEach(obj =>
                            {
                                // A re-added location is shown as selected, and its ID committed,
                                // when it is already in SyncedLocations.
                                if (obj.LocationId != location.ID && !OtherLocationList.Any(x => x.LocationId == obj.LocationId))
                                {
                                    StockingLocation select = ConfigurationService?.UserInfo?.SyncedLocations?.FirstOrDefault(x => x.LocationId == obj.LocationId);
                                    var item1 = Utility.GetStockingLocationsModel(obj);
                                    if (select != null)
                                    {
                                        item1.IsSelected = true;
                                        SelectedOtherlocationsId.Add(item1.LocationId);
                                    }
                                    OtherLocationList.Add(item1);
                                }
                            });
                            // Rebuilds the summary from the IsSelected flags in list order, in the
                            // same "A (X) , B (Y) " form.
                            TempSelectedOtherLocationName = "";
                            int automationIndex = 0;
                            OtherLocationList?.ForEach(obj =>
                            {
                                obj.AutomationIndex = automationIndex++;
                                if (obj.IsSelected)
                                {
                                    if (String.IsNullOrEmpty(TempSelectedOtherLocationName))
                                    {
                                        TempSelectedOtherLocationName = obj.Name + " (" + obj?.LocationType + ") ";
                                    }
                                    else
                                    {
                                        TempSelectedOtherLocationName = TempSelectedOtherLocationName + ", " + obj.Name + " (" + obj?.LocationType + ") ";
                                    }
                                }
                            });
                            SelectedOtherLocationName = TempSelectedOtherLocationName;
                            // The sort happens after numbering, so a re-added location takes its
                            // place in name order.
                            OtherLocationList = OtherLocationList?.OrderBy(Item => Item.Name).ToObservableCollection();
                            MessagingCenter.Send(this, "ClearOtherLocationsSearchText", OpenOtherLocationsPopup);
                        }
                        TempLocationStockItem = location;
                        // A different location from the committed one shows Cancel in place of the
                        // back title. Tapping the committed one again hides Cancel but leaves
                        // IsHeaderVisible as it was.
                        if (previousLocationID != location?.ID)
                        {
                            ShowCancel = true;
                            ShowBackTitle = false;
                            IsHeaderVisible = true;
                        }
                        else
                        {
                            ShowCancel = false;
                            ShowBackTitle = true;
                        }
                        if (location != null)
                        {
                            SelectedLocationName = location.Name + " (" + TempLocationStockItem?.LocationType + ") ";
                        }
                        previousLocationIDOutsideClickPopup = location?.ID;
                        // Keeps one selected entry: the tapped location is marked and every other
                        // entry in LocationList is cleared.
                        location.IsSelected = true;
                        LocationList?.ForEach(obj =>
                        {
                            if (obj.ID != location?.ID) obj.IsSelected = false;
                        });
                        OpenPopup = false;
                    }
                }

                // Sent after a successful pick or a non-location item; the offline rejection
                // returns before reaching this.
                MessagingCenter.Send(this, "ClearSearchText", openPopup);
            }
        }

        /// <summary>
        /// Closes the default-location popup without changing the pending choice and asks the view
        /// to clear its search text.
        /// </summary>
        void CloseClicked()
        {
            OpenPopup = false;
            MessagingCenter.Send(this, "ClearSearchText", openPopup);
        }

        void ClearTextClicked()
        {
            MessagingCenter.Send(this, "ClearSearchText", openPopup);
        }

        /// <summary>
        /// Same guard and offline rule as OpenLocationPopup, applied to the other-locations popup.
        /// </summary>
        async void OtherLocationOpenPopup()
        {
            if (otherLocTaps == 0)
                otherLocTaps++;
            else
                return;

            LoggerService.ACTrackEvent(SETTINGS, "Open Other Location Popup", null);
            if (!IsInternetAvailable)
            {
                if (ConfigurationService?.UserInfo?.SyncedLocations?.Count == 0)
                {
                    await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
                    otherLocTaps = 0;
                    return;
                }
            }
            MessagingCenter.Send(this, "OtherSyncedLocationShow", openPopup);
            OpenOtherLocationsPopup = !OpenOtherLocationsPopup;
            otherLocTaps = 0;
        }

        void ClearTextOtherLocationsClicked()
        {
            MessagingCenter.Send(this, "ClearOtherLocationsSearchText", OpenOtherLocationsPopup);
        }

        /// <summary>
        /// Moves the popup's IsSelected flags into SelectedOtherlocationsId. Added or removed IDs
        /// set IsHeaderVisible, and added IDs also set newOtherlocationAdded. The summary is
        /// rebuilt, and Cancel is shown if any change is pending, counting earlier ones.
        /// </summary>
        async void ApplySelectedOtherLocations()
        {
            LoggerService.ACTrackEvent(SETTINGS, "Apply Selected Other Location", null);
            // Turns a null summary into an empty string before it is rebuilt.
            if (string.IsNullOrEmpty(SelectedOtherLocationName))
            {
                SelectedOtherLocationName = "";
            }
            TempSelectedOtherLocationName = "";
            for (int i = 0; i < OtherLocationList.Count; i++)
            {
                StockingLocation obj = OtherLocationList[i];
                if (obj.IsSelected)
                {
                    if (!SelectedOtherlocationsId.Contains(obj.LocationId))
                    {
                        IsHeaderVisible = true;
                        newOtherlocationAdded = true;
                        SelectedOtherlocationsId.Add(obj.LocationId);
                    }
                    if (String.IsNullOrEmpty(TempSelectedOtherLocationName))
                    {
                        TempSelectedOtherLocationName = obj.Name + " (" + obj?.LocationType + ") ";
                    }
                    else
                    {
                        TempSelectedOtherLocationName = TempSelectedOtherLocationName + ", " + obj.Name + " (" + obj?.LocationType + ") ";
                    }
                }
                else if (SelectedOtherlocationsId.Contains(obj.LocationId))
                {
                    IsHeaderVisible = true;
                    SelectedOtherlocationsId.Remove(obj.LocationId);
                }
            }
            SelectedOtherLocationName = TempSelectedOtherLocationName;
            // IsHeaderVisible can already be true from a default-location tap, so Cancel stays
            // visible even when this popup changed nothing.
            if (IsHeaderVisible)
            {
                ShowCancel = true;
                ShowBackTitle = false;
            }
            else
            {
                ShowCancel = false;
                ShowBackTitle = true;
            }
            OpenOtherLocationsPopup = false;
            MessagingCenter.Send(this, "ClearOtherLocationsSearchText", OpenOtherLocationsPopup);
        }

        /// <summary>
        /// Closing without Apply resets every IsSelected flag to match SelectedOtherlocationsId,
        /// dropping unapplied checks, and rebuilds the summary from that list.
        /// </summary>
        void CloseOtherLocationsClicked()
        {
            OpenOtherLocationsPopup = false;
            TempSelectedOtherLocationName = "";
            OtherLocationList?.ForEach(obj =>
            {
                if (SelectedOtherlocationsId.Exists(x => x == obj.LocationId))
                {
                    obj.IsSelected = true;
                    if (String.IsNullOrEmpty(TempSelectedOtherLocationName))
                    {
                        TempSelectedOtherLocationName = obj.Name + " (" + obj?.LocationType + ") ";
                    }
                    else
                    {
                        TempSelectedOtherLocationName = TempSelectedOtherLocationName + ", " + obj.Name + " (" + obj?.LocationType + ") ";
                    }
                    if (!SelectedOtherlocationsId.Contains(obj.LocationId))
                        SelectedOtherlocationsId.Add(obj.LocationId);
                }
                else
                {
                    obj.IsSelected = false;
                    if (SelectedOtherlocationsId.Contains(obj.LocationId))
                    {
                        SelectedOtherlocationsId.Remove(obj.LocationId);
                    }
                }
            });
            SelectedOtherLocationName = TempSelectedOtherLocationName;
            MessagingCenter.Send(this, "ClearOtherLocationsSearchText", OpenOtherLocationsPopup);
        }

        /// <summary>
        /// Commits the pending default and the checked other locations to UserInfo and both
        /// services, then opens the sync screen unless nothing needs syncing.
        /// </summary>
        async Task SaveSelectedLocation()
        {
            if (saveTaps == 0)
                saveTaps++;
            else
                return;

            LoggerService.ACTrackEvent("Setting", "Save Selected Location", null);

            // Offline Save is refused only during first-time setup; otherwise it saves locally and
            // skips the sync navigation further down.
            if (!IsInternetAvailable && InitUserSetting)
            {
                await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
                saveTaps = 0;
                return;
            }
            // Worked out before SyncedLocations is cleared: it is true when the new default was
            // already synced and no other location was added, which later skips the sync.
            bool isLocationArray = ConfigurationService?.UserInfo?.SyncedLocations?.Exists(x => x.LocationId == TempLocationStockItem.LocationId) == true && newOtherlocationAdded == false;
            InitialLocationStockItem = TempLocationStockItem;
            if (ConfigurationService.UserInfo != null)
            {
                // Keeps the earlier default and synced set; ToList makes a separate list, so the
                // Clear below does not empty OldSyncedLocations.
                ConfigurationService.UserInfo.previousSelectedLocation = ConfigurationService.UserInfo.SelectedLocation;
                ConfigurationService.UserInfo.OldSyncedLocations = ConfigurationService?.UserInfo?.SyncedLocations?.Select(x => x).ToList();
                
                // Earlier synced IDs joined with commas, e.g. "id1,id2".
                ConfigurationService.PreviousSyncedLocationIDs = string.Join(",", ConfigurationService?.UserInfo?.SyncedLocations?.Select(x => x.ID));
                ConfigurationService.PreviousLocationID = SettingsService.LocationID;
            }
            // SyncedLocations is rebuilt from scratch: the new default first, then each checked
            // other location.
            ConfigurationService?.UserInfo?.SyncedLocations?.Clear();
            // The pending default replaces the selected location only when UserInfo already had
            // one selected.
            if (ConfigurationService.UserInfo?.SelectedLocation != null)
            {
                ConfigurationService.UserInfo.SelectedLocation = TempLocationStockItem;
                SettingsService.LocationID = Convert.ToString(TempLocationStockItem?.ID);
                if (!ConfigurationService.UserInfo.SyncedLocations.Exists(x => x.LocationId == TempLocationStockItem.LocationId))
                {
                    ConfigurationService.UserInfo.SyncedLocations.Add(TempLocationStockItem);
                }
                // Tells the session service the user's new stock location by its Mnemonic.
                await EvleLio.Utils.DataManager.Instance.SessionService.UpdateStockLocation(SettingsService.Username, TempLocationStockItem.Mnemonic);
            }
            // Adds each checked other location that is not already in the list, so no LocationId
            // appears twice.
            if (OtherLocationList.Count > 0)
            {
                OtherLocationList.ForEach(obj =>
                {
                    if (obj.IsSelected && !ConfigurationService.UserInfo.SyncedLocations.Exists(x => x.LocationId == obj.LocationId))
                    {
                        ConfigurationService.UserInfo.SyncedLocations.Add(obj);
                    }
                });
            }
            previousLocationID = ConfigurationService.UserInfo?.SelectedLocation?.ID;
            ShowCancel = false;
            ShowBackTitle = true;
            IsHeaderVisible = false;
            // The same comma-joined ID list goes to the settings store and the configuration,
            // which Initialize and ResetOtherLocations read back.
            SettingsService.SyncedLocationIDs = string.Join(",", ConfigurationService?.UserInfo?.SyncedLocations?.Select(x => x.ID));
            ConfigurationService.SyncedLocationIDs = string.Join(",", ConfigurationService?.UserInfo?.SyncedLocations?.Select(x => x.ID));
            if (!InitUserSetting)
            {
                // Outside first-time setup, sync is skipped when offline or when the synced set
                // did not gain anything new.
                if (isLocationArray || !IsInternetAvailable)
                {
                    saveTaps = 0;
                    return; // No updates needed
                }
                await NavigationService.NavigateToAsync<SyncApiViewModel>("AutoSyncSettings", false);
            }
            else
            {
                await NavigationService.NavigateToAsync<SyncApiViewModel>("InitUserSettings", false);
            }
            // Reached after navigation returns; the early return above resets the guard on its
            // own.
            saveTaps = 0;
        }

        /// <summary>
        /// Discards pending changes: the default location, LocationList flags and the label go back
        /// to InitialLocationStockItem, and the other list is rebuilt from the saved IDs.
        /// </summary>
        void CancelSelectedLocation()
        {
            if (cancelTaps == 0)
                cancelTaps++;
            else
                return;

            LoggerService.ACTrackEvent(SETTINGS, "Cancel Selected Location", null);
            ShowCancel = false;
            ShowBackTitle = true;
            // The selected location is restored only when UserInfo already has one, matching the
            // check in Save.
            if (ConfigurationService.UserInfo?.SelectedLocation != null)
            {
                ConfigurationService.UserInfo.SelectedLocation = InitialLocationStockItem;
            }
            LocationList?.ForEach(obj =>
            {
                if (obj.ID != InitialLocationStockItem?.ID)
                {
                    obj.IsSelected = false;
                }
                else
                {
                    obj.IsSelected = true;
                }
            });
            previousLocationIDOutsideClickPopup = previousLocationID;
            TempLocationStockItem = InitialLocationStockItem;
            SelectedLocationName = InitialLocationStockItem?.Name + " (" + InitialLocationStockItem?.LocationType + ") ";

            ResetOtherLocations();
            IsHeaderVisible = false;
            cancelTaps = 0;
        }

        /// <summary>
        /// Rebuilds the other-location list around the committed default. It removes that default
        /// if present, adds back any missing location, and re-sorts. Then, if saved IDs exist, it
        /// resets the flags, the committed ID list and the summary from them.
        /// </summary>
        void ResetOtherLocations()
        {
            if (OtherLocationList?.Count > 0)
            {
                // The entry is found by comparing LocationId with the committed default's ID, the
                // same pairing LocationTapped uses.
                var item = OtherLocationList?.FirstOrDefault(x => x.LocationId == InitialLocationStockItem.ID);
                if (item != null)
                {
                    OtherLocationList?.Remove(item);
                }
                ConfigurationService?.UserInfo?.Locations.ForEach(obj =>
                {
                    if (obj.LocationId != InitialLocationStockItem.LocationId)
                    {
                        if (!OtherLocationList.Any(x => x.LocationId == obj.LocationId)) OtherLocationList.Add(Utility.GetStockingLocationsModel(obj));
                    }
                });
                OtherLocationList = OtherLocationList?.OrderBy(Item => Item.Name).ToObservableCollection();
            }
            TempSelectedOtherLocationName = "";
            // With no saved IDs, the flags and committed ID list stay as they are and the summary
            // ends up empty.
            if (!String.IsNullOrEmpty(SettingsService.SyncedLocationIDs))
            {
                SelectedOtherlocationsId.Clear();
                OtherLocationList?.ForEach(obj =>
                {
                    obj.IsSelected = false;
                    // The check is on SettingsService, but the match uses ConfigurationService's
                    // copy, which Initialize and Save keep equal.
                    if (ConfigurationService.SyncedLocationIDs.Contains(Convert.ToString(obj.ID)))
                    {
                        obj.IsSelected = true;
                        if (String.IsNullOrEmpty(TempSelectedOtherLocationName))
                        {
                            TempSelectedOtherLocationName = obj.Name + " (" + obj?.LocationType + ") ";
                        }
                        else
                        {
                            TempSelectedOtherLocationName = TempSelectedOtherLocationName + ", " + obj.Name + " (" + obj?.LocationType + ") ";
                        }
                        SelectedOtherlocationsId.Add(obj.LocationId);
                    }
                });
            }
            SelectedOtherLocationName = TempSelectedOtherLocationName;
            MessagingCenter.Send(this, "ClearOtherLocationsSearchText", OpenOtherLocationsPopup);
        }

        /// <summary>
        /// Reads the last full sync time (without images) and formats it for display.
        /// </summary>
        async Task UpdateLastSyncDateTime()
        {
            var lastSyncDate = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.AllWithOutImages);
            // A stored value equal to DateTime.MinValue plus 1899 years, 1 January 1900, shows
            // "--" in place of a time.
            if (lastSyncDate == DateTime.MinValue.AddYears(1899))
            {
                LastSyncDateTime = "--";
            }
            else
            {
                // The stored time is treated as UTC and converted to device local time; the result
                // is local despite the variable name.
                DateTime utcTime = TimeZoneInfo.ConvertTimeFromUtc(lastSyncDate, TimeZoneInfo.Local);
                // Month/day/year with a 12-hour clock and AM/PM marker.
                LastSyncDateTime = utcTime.ToString("MM/dd/yyyy hh:mm tt");
            }
        }

        /// <summary>
        /// Opens the sync screen with "Settings" as its argument. The offline check runs before the
        /// guard, so every offline tap shows the alert.
        /// </summary>
        async Task InitiateSyncProcess()
        {
            if (!IsInternetAvailable)
            {
                await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
                return;
            }
            if (click > 0) return;
            click++;
            LoggerService.ACTrackEvent(SETTINGS, "Open Sync Web API", null);
            await NavigationService.NavigateToAsync<SyncApiViewModel>("Settings", false);
            click = 0;
        }
        #endregion
    }
}
