/*
 * Represents an item's stock at one location for selection in material views. It carries on-hand
 * quantity, unit of measure and identifiers, plus a selection flag and background colour that
 * notify bound views. Whether the radio button hides is worked out on each read from the
 * configured user's synced locations.
 */
using System;
using FSMobileApp.Services.Configuration;
using FSMobileApp.ViewModels.Base;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class StockingLocation : BindableObject
    {
        #region Private variables
        private bool isSelected;
        private Color bGColor;
        [JsonIgnore]
        private bool isInvExistAtDefaultLoc;
        #endregion

        #region Properties



        /// <summary>
        /// Alias of LocationId; MaterialsRequired.OtherLocationStockInfo filters on this value.
        /// </summary>
        public Guid ID { get => LocationId; }
        public string Name { get; set; }

        public double QOH { get; set; }

        public string LocationType { get; set; }

        public string Mnemonic { get; set; }
        public Guid? IssueUOMID { get; set; }

        public CodeTypeSystem UOM { get; set; }
        public Guid LocationId { get; set; }

        public Guid? MaterialItemID { get; set; }

        public string MaterialItem { get; set; }

        public Guid? MaterialRequiredID { get; set; }
        public Guid? CompanyID { get; set; }

        public double Quantity { get; set; }

        public DateTime QtyIssuedToDate { get; set; }

        public Guid UserID { get; set; }

        public bool AreBinAssigned { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Joins the material item and mnemonic with an underscore, the same shape as
        /// MaterialsRequired.Item_n_Loc.
        /// </summary>
        public string item_n_loc
        {
            get { return MaterialItem + "_" + Mnemonic; }
        }

        public Color BGColor
        {
            get { return bGColor; }
            set
            {
                bGColor = value;
                OnPropertyChanged("BGColor");
            }
        }
        [JsonIgnore]
        public bool IsInvExistAtDefaultLoc
        {
            get { return isInvExistAtDefaultLoc; }
            set
            {
                isInvExistAtDefaultLoc = value;
                OnPropertyChanged("IsInvExistAtDefaultLoc");
            }
        }
        [JsonIgnore]
        public bool IsRadioBtnHide
        {
            get
            {
                // Resolves the configuration service on every read rather than holding it.
                var configurationService = ViewModelLocator.Resolve<IConfigurationService>();
                // True when this location is among the user's synced locations, and also true when
                // that list is null.
                return configurationService.UserInfo.SyncedLocations?.Exists(x => x.LocationId == this.LocationId) ?? true;
            }
        }
        [JsonIgnore]
        public int AutomationIndex { get; set; }

        #endregion
    }
}
