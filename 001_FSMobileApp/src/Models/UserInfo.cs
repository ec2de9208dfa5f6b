/*
 * Holds the signed-in user's profile, credentials, company, roles and stocking locations as one
 * bindable model that Newtonsoft.Json can serialize. Members marked JsonIgnore stay local and are
 * left out of any JSON written or read. Only SelectedLocation raises a change notification, so
 * bindings to the other properties do not refresh when they change.
 */
using FSMobileApp.Models.Ticket;
using FSMobileApp.Models.User;
using Newtonsoft.Json;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace FSMobileApp.Models
{
    public class UserInfo : BindableObject
    {
        /// <summary>
        /// Not serialized, and as a public field it carries no change notification.
        /// </summary>
        [JsonIgnore]
        public StockingLocation previousSelectedLocation;

        #region ctor
        /// <summary>
        /// Starts the role and synced-location lists empty so callers can add to them without null
        /// checks; Locations and Company stay null until assigned.
        /// </summary>
        public UserInfo()
        {
            SecurityRoles = new List<SecurityRoles>();
            SyncedLocations = new List<StockingLocation>();
            OldSyncedLocations = new List<StockingLocation>();
        }
        #endregion

        public string UserName { get; set; }
        public string UserNameSuffix { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string Token { get; set; }
        public Guid ID { get; set; }
        public bool IsDirty { get; set; }
        public bool GetPrivileges { get; set; }
        public bool IsRememberMe { get; set; }
        public string mnemonic { get; set; }

        public Company Company { get; set; }
        public List<SecurityRoles> SecurityRoles { get; set; }
        public List<StockingLocation> Locations { get; set; }

        [JsonIgnore]
        public List<StockingLocation> SyncedLocations { get; set; }
        [JsonIgnore]
        public List<StockingLocation> OldSyncedLocations { get; set; }

        private StockingLocation selectedLocation;
        public StockingLocation SelectedLocation
        {
            get
            {
                return selectedLocation;
            }
            set
            {
                selectedLocation = value;
                OnPropertyChanged(nameof(SelectedLocation));
            }
        }
    }
}
