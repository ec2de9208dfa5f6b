/*
 * Material item model with per-location stock data. An item carries a list of StockingLocation
 * entries and its own LocationID. IssueUOMCode, QOH and AreBinAssigned each look up the first
 * entry whose LocationId matches, so changing LocationID or Locations changes what they return
 * without any notification. Selection, quantity, requested quantity and the two highlighted
 * FormattedString properties raise PropertyChanged for binding. CodeType is a plain code, name and
 * description record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FSMobileApp.Models.Ticket;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FSMobileApp.Models.Material
{
    public class MaterialItem : BindableObject
    {
        private bool isSelected;
        private decimal quantity;
        private decimal _reqQty;

        [JsonIgnore]
        private FormattedString highlightItemNo;

        [JsonIgnore]
        private FormattedString highlightDescription;

        public Guid ID { get; set; }

        public string ItemNumber { get; set; }

        public string ShortDescription { get; set; }

        public string LongDescription { get; set; }

        public decimal StandardCost { get; set; }

        public CodeTypeSystem UOM { get; set; }
        /// <summary>
        /// Null when UOM is null, otherwise the ID of UOM.
        /// </summary>
        public Guid? UOMID
        {
            get
            {
                return UOM?.ID;
            }
        }
        public bool RestrictedIssue { get; set; }

        public bool Returnable { get; set; }

        public string ImagePath { get; set; }

        public string OriginalImageFilePath { get; set; }

        public string ImageUrl
        {
            get
            {
                if (!string.IsNullOrEmpty(ImagePath))
                {
                    return ImagePath;
                }
                return "DefaultMaterial.png";
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Stores the absolute value, so assigning -3 keeps 3 and a negative quantity is never
        /// stored.
        /// </summary>
        public decimal Quantity
        {
            get
            {
                return quantity;
            }
            set
            {
                quantity = Math.Abs(value);
                OnPropertyChanged(nameof(Quantity));
            }
        }

        /// <summary>
        /// Plain property with no notification, separate from ReqQty; nothing in this class copies
        /// between the two.
        /// </summary>
        public decimal ReqQuantityTemp
        {
            get;
            set;
        }

        public decimal ReqQty
        {
            get { return _reqQty; }
            // Notifies with the literal "ReqQty", which must match the property name if the
            // property is ever renamed.
            set { _reqQty = value; OnPropertyChanged("ReqQty"); }
        }


        public bool IsDescriptionEditAllowed { get; set; }

        public Guid LocationID { get; set; }
        /// <summary>
        /// Issue unit code of the matching location. It is an empty string when Locations is null,
        /// has no entry for LocationID, or that entry has no UOM or Code. With duplicate LocationId
        /// entries the first one wins.
        /// </summary>
        public string IssueUOMCode
        {
            get
            {
                return Convert.ToString(Locations?.FirstOrDefault(x => x.LocationId == LocationID)?.UOM?.Code ?? "");
            }
        }

        public string Note { get; set; }

        public Guid ItemID { get; set; }

        public string PreferredSuplier { get; set; }

        public string PreferredSuplierItem { get; set; }

        public Guid PriceBookItemId { get; set; }

        public bool IsFrequentlyUsed { get; set; }

        public Guid? CategoryID { get; set; }

        public string CategoryPath { get; set; }

        /// <summary>
        /// Quantity on hand at LocationID, formatted with no decimal places; a null Locations list
        /// or no matching entry shows "0".
        /// </summary>
        public string QOH
        {
            get
            {
                var location = Locations?.Find(x => x.LocationId == LocationID);
                return string.Format("{0:F0}", location?.QOH ?? 0); ;
            }
        }

        public decimal Price { get; set; }

        public decimal Min { get; set; }

        public decimal Max { get; set; }

        public decimal ROQ { get; set; }

        public decimal Critical { get; set; }

        public decimal OpenRestockQuantity { get; set; }

        public decimal OpenIssueQuantity { get; set; }

        public decimal OpenTransferQuantityIn { get; set; }

        public decimal OpenTransferQuantityOut { get; set; }

        public bool IsBinAssigned { get; set; }
        /// <summary>
        /// False when no location matches, since Convert.ToBoolean of a null value returns false.
        /// It is independent of the stored IsBinAssigned flag, which this class never sets from
        /// Locations.
        /// </summary>
        public bool AreBinAssigned
        {
            get {
                return Convert.ToBoolean(Locations?.FirstOrDefault(x => x.LocationId == LocationID)?.AreBinAssigned); }
        }

        public List<string> MissingItems { get; set; }

        public List<StockingLocation> Locations { get; set; }

        /// <summary>
        /// Excluded from JSON; these FormattedStrings serve only for display.
        /// </summary>
        [JsonIgnore]
        public FormattedString HighlightedItemNo
        {
            get
            {
                return highlightItemNo;
            }
            set
            {
                highlightItemNo = value;
                OnPropertyChanged(nameof(HighlightedItemNo));
            }
        }

        [JsonIgnore]
        public FormattedString HighlightedDescription
        {
            get
            {
                return highlightDescription;
            }
            set
            {
                highlightDescription = value;
                OnPropertyChanged(nameof(HighlightedDescription));
            }
        }

        [JsonIgnore]
        public int AutomationIndex { get; set; }
    }

    /// <summary>
    /// Code record whose ID is a string and whose resource IDs are untyped objects.
    /// </summary>
    public class CodeType
    {
        public string ID { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public object NameResourceID { get; set; }

        public object DescriptionResourceID { get; set; }

        public string Type { get; set; }

    }

}
