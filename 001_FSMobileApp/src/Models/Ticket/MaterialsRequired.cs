/*
 * Holds one material line on a ticket and exposes bindable values derived from it, for example QOH
 * and IssueUOMCode. Quantities, stock levels, notes and parent-line data are set mostly through
 * notifying setters. Several read-only values are worked out from LocationStockInfo by matching
 * each entry's LocationId against this line's LocationID: the on-hand count, the issue unit code
 * and the list of other locations. Because those derived values have no backing field, some
 * setters raise notifications for them too, so views bound to them read them again. Text-only
 * helpers are marked JsonIgnore so they stay out of serialized output.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FSMobileApp.ViewModels.Base;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class MaterialsRequired : BindableObject
    {
        #region Private Variables
        string _Location;
        string _description;
        decimal required;
        decimal issueQty;
        decimal issuedQty;
        decimal _Min;
        decimal _Max;
        decimal _ROQ;
        decimal _Critical;
        decimal _OpenRestockQuantity;
        decimal _OpenIssueQuantity;
        decimal _OpenTransferQuantityIn;
        decimal _OpenTransferQuantityOut;
        string note;
        int lineCounter;
        int _InitialRequired;
        /// <summary>
        /// Per-location stock records. QOH, IssueUOMCode, OtherLocationStockInfo,
        /// OtherLocationsCount and LocationCount all read this collection, and each is null-safe
        /// when it has not been assigned.
        /// </summary>
        ObservableCollection<StockingLocation> locationStockInfo;
        string parentItemNo;
        string parentDescription;
        string parentLineCounter;
        [JsonIgnore]
        bool isDirty;
        [JsonIgnore]
        bool isInvExistAtDefaultLoc;

        private ToggleText descriptopnToggle;
        private ToggleText noteToggle;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates both toggles up front so bindings to their members never meet a null. The note
        /// toggle starts collapsed with a four-line limit; the description toggle keeps
        /// ToggleText's own defaults.
        /// </summary>
        public MaterialsRequired()
        {
            DescriptopnToggle = new ToggleText();
            NoteToggle = new ToggleText() { Expand = false, MaxLines = 4 };
        }


        #endregion

        #region Properties

        public Guid? ID { get; set; }

        public string ItemNo { get; set; }

        public string LocationMnemonic { get; set; }

        /// <summary>
        /// Besides its own name, the setter raises QOH and IssueUOMCode. Views bound to those
        /// values re-read them here, because those getters have no setter of their own to announce
        /// a change.
        /// </summary>
        public string Location
        {
            get { return _Location; }
            set
            {
                _Location = value;
                OnPropertyChanged("Location");
                OnPropertyChanged("QOH");
                OnPropertyChanged("IssueUOMCode");

            }
        }

        /// <summary>
        /// Key that QOH, IssueUOMCode and OtherLocationStockInfo match against. Setting it raises
        /// nothing, so bound derived values refresh only when Location is set afterwards.
        /// </summary>
        public Guid? LocationID { get; set; }

        public bool Returnable { get; set; }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        public decimal Required
        {
            get { return required; }
            set
            {
                // Only the magnitude is stored, so -3 becomes 3. HideSwapArrowVisible is also
                // raised because it compares this value with IssuedQty.
                required = Math.Abs(value);
                OnPropertyChanged("Required");
                OnPropertyChanged("HideSwapArrowVisible");
            }
        }

        public decimal Issue
        {
            get { return issueQty; }
            set
            {
                // Also stores the magnitude only. Unlike Required, it affects no derived value, so
                // no other notification is raised.
                issueQty = Math.Abs(value);
                OnPropertyChanged("Issue");
            }
        }

        public decimal IssuedQty
        {
            get { return issuedQty; }
            set
            {
                // Stored with its sign, unlike Required and Issue. The swap-arrow flag is
                // re-raised because it depends on this value.
                issuedQty = value;
                OnPropertyChanged("IssuedQty");
                OnPropertyChanged("HideSwapArrowVisible");
            }
        }

        public decimal Min
        {
            get { return _Min; }
            set
            {
                _Min = value;
                OnPropertyChanged("Min");
            }
        }

        public decimal Max
        {
            get { return _Max; }
            set
            {
                _Max = value;
                OnPropertyChanged("Max");
            }
        }

        public decimal ROQ
        {
            get { return _ROQ; }
            set
            {
                _ROQ = value;
                OnPropertyChanged("ROQ");
            }
        }

        public decimal Critical
        {
            get { return _Critical; }
            set
            {
                _Critical = value;
                OnPropertyChanged("Critical");
            }
        }
        public decimal OpenRestockQuantity
        {
            get { return _OpenRestockQuantity; }
            set
            {
                _OpenRestockQuantity = value;
                OnPropertyChanged("OpenRestockQuantity");
            }
        }

        public decimal OpenIssueQuantity
        {
            get { return _OpenIssueQuantity; }
            set
            {
                _OpenIssueQuantity = value;
                OnPropertyChanged("OpenIssueQuantity");
            }
        }

        public decimal OpenTransferQuantityIn
        {
            get { return _OpenTransferQuantityIn; }
            set
            {
                _OpenTransferQuantityIn = value;
                OnPropertyChanged("OpenTransferQuantityIn");
            }
        }

        public decimal OpenTransferQuantityOut
        {
            get { return _OpenTransferQuantityOut; }
            set
            {
                _OpenTransferQuantityOut = value;
                OnPropertyChanged("OpenTransferQuantityOut");
            }
        }

        public string Note
        {
            get { return note; }
            set
            {
                note = value;
                OnPropertyChanged("Note");
            }
        }

        public int LineCounter
        {
            get { return lineCounter; }
            set
            {
                lineCounter = value;
                OnPropertyChanged("LineCounter");
            }
        }

        /// <summary>
        /// A whole number, whereas Required is decimal, so fractional required amounts cannot be
        /// held here.
        /// </summary>
        public int InitialRequired
        {
            get { return _InitialRequired; }
            set
            {
                _InitialRequired = value;
                OnPropertyChanged("InitialRequired");
            }
        }

        public decimal StandardCost { get; set; }

        public decimal Price { get; set; }

        public Guid? ParentPriceBookItemID { get; set; }

        public Guid? ItemId { get; set; }

        public Guid? UOMID { get; set; }

        public string UOMName { get; set; }

        public string UOMCode { get; set; }

        public bool IsDescriptionEditAllowed { get; set; }

        public ObservableCollection<StockingLocation> LocationStockInfo
        {
            get { return locationStockInfo; }
            set
            {
                locationStockInfo = value;
                OnPropertyChanged("LocationStockInfo");
            }
        }

        public Guid? TicketID { get; set; }

        /// <summary>
        /// Joins the item number and location mnemonic with an underscore, e.g. "A100" and "WH"
        /// give "A100_WH". A null part adds nothing, so a null mnemonic gives "A100_".
        /// </summary>
        public string Item_n_Loc { get { return ItemNo + "_" + LocationMnemonic; } }

        public decimal PreviousIssue { get; set; }

        public string ParentItemNo
        {
            get { return parentItemNo; }
            set
            {
                parentItemNo = value;
                OnPropertyChanged("ParentItemNo");
            }
        }
        public string ParentDescription
        {
            get { return parentDescription; }
            set
            {
                parentDescription = value;
                OnPropertyChanged("ParentDescription");
            }
        }
        public string ParentLineCounter
        {
            get { return parentLineCounter; }
            set
            {
                // "00" is normalised to an empty string. Every other value, null included, is
                // stored unchanged.
                if (value == "00")
                {
                    parentLineCounter = value = string.Empty;
                }
                parentLineCounter = value;
                OnPropertyChanged("ParentLineCounter");
            }
        }

        [JsonIgnore]
        public List<StockingLocation> OtherLocationStockInfo
        {
            // A new list on each read, holding every entry whose ID (its LocationId) differs from
            // LocationID. It is null when LocationStockInfo is null, and holds every entry when
            // LocationID is null.
            get => LocationStockInfo?.Where(x => x.ID != LocationID)?.ToList();
        }

        /// <summary>
        /// This public property carries no JsonIgnore, so with default settings the dirty flag is
        /// serialized, although its backing field is marked.
        /// </summary>
        public bool IsDirty
        {
            get { return isDirty; }
            set
            {
                isDirty = value;
                OnPropertyChanged("IsDirty");
            }
        }

        [JsonIgnore]
        public string QOH
        {
            get
            {
                // Takes the first entry at LocationID, or 0 if there is none. It is formatted with
                // no decimals, so 12.6 shows as "13".
                var qoh = LocationStockInfo?.FirstOrDefault(x => x.LocationId == LocationID)?.QOH ?? 0;
                return string.Format("{0:F0}", qoh);
            }

        }

        [JsonIgnore]
        public string ImagePath { get; set; }

        [JsonIgnore]
        public string OriginalImageFilePath { get; set; }

        [JsonIgnore]
        public string ImageUrl
        {
            // Falls back to the bundled default image when no path is set or the path is empty.
            get => String.IsNullOrEmpty(ImagePath) ? "DefaultMaterial.png" : ImagePath;
        }

        public string IssueUOMCode
        {
            // Gives an empty string when the list is null, when no entry matches LocationID, or
            // when the matched entry has no UOM or code.
            get { return Convert.ToString(LocationStockInfo?.FirstOrDefault(x => x.LocationId == LocationID)?.UOM?.Code ?? ""); }
        }

        /// <summary>
        /// True whenever the required and issued amounts differ, e.g. Required 5 and IssuedQty 3
        /// gives true. Required's setter stores an absolute value, but IssuedQty keeps its sign, so
        /// Required 2 and IssuedQty -2 also gives true.
        /// </summary>
        [JsonIgnore]
        public bool HideSwapArrowVisible { get { return (Required != IssuedQty); } }

        /// <summary>
        /// A flag, despite the name. A null list gives false, because a lifted comparison against
        /// null is false.
        /// </summary>
        public bool OtherLocationsCount
        {
            get { return OtherLocationStockInfo?.Count > 0; }
        }

        /// <summary>
        /// Same null handling: true only if at least one stock record is loaded.
        /// </summary>
        public bool LocationCount
        {
            get { return LocationStockInfo?.Count > 0; }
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

        public ToggleText DescriptopnToggle
        {
            get { return descriptopnToggle; }
            set
            {
                descriptopnToggle = value;
                OnPropertyChanged("DescriptopnToggle");
            }
        }
        public ToggleText NoteToggle
        {
            get { return noteToggle; }
            set
            {
                noteToggle = value;
                OnPropertyChanged("NoteToggle");
            }
        }
        #endregion

    }
}
