using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FSMobileApp.Models.Ticket
{
    /// <summary>
    /// Price-book item for list and grid screens. Only the properties with explicit setters below
    /// raise change notification.
    /// </summary>
    public class PriceBookItem : BindableObject
    {
        private decimal _quantity;

        private decimal _quantityValue;

        /// <summary>
        /// UOM starts as an empty object, so bindings to it do not hit null. A payload can still
        /// set it to null, and QtyUOMCode tolerates that.
        /// </summary>
        public PriceBookItem()
        {
            UOM = new UOM();
        }

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public Guid ID { get; set; }

        /// <summary>
        /// Gets or sets the item no.
        /// </summary>
        /// <value>The item no.</value>
        public string ItemNo { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is frequently used.
        /// </summary>
        /// <value><c>true</c> if this instance is frequently used; otherwise, <c>false</c>.</value>
        public bool IsFrequentlyUsed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is agreement excluded.
        /// </summary>
        /// <value><c>true</c> if this instance is agreement excluded; otherwise, <c>false</c>.</value>
        public bool IsAgreementExcluded { get; set; }

        /// <summary>
        /// Gets or sets the note.
        /// </summary>
        /// <value>The note.</value>
        public string Note { get; set; }

        /// <summary>
        /// Gets or sets the image URL.
        /// </summary>
        /// <value>The image URL.</value>
        public string ImageUrl { get; set; }

        /// <summary>
        /// Gets or sets the original image file path.
        /// </summary>
        /// <value>The original image file path.</value>
        public string OriginalImageFilePath { get; set; }

        /// <summary>
        /// Gets or sets the location ID.
        /// </summary>
        /// <value>The location ID.</value>
        public Guid? LocationID { get; set; }

        /// <summary>
        /// Gets or sets the service agreement ID.
        /// </summary>
        /// <value>The service agreement ID.</value>
        public Guid? ServiceAgreementID { get; set; }

        /// <summary>
        /// Gets the item image URL.
        /// </summary>
        /// <value>The item image URL.</value>
        [JsonIgnore]
        public string ItemImageUrl
        {
            get
            {
                // A non-empty ImageUrl always wins. Otherwise a bundled default image is chosen by
                // ItemType. Any type other than material, labor or service agreement gets the
                // service image.
                if (!string.IsNullOrEmpty(ImageUrl))
                {
                    return ImageUrl;
                }
                else
                {
                    switch (ItemType)
                    {
                        case TicketItemTypes.Material: return "DefaultMaterial.png";
                        case TicketItemTypes.Labor: return "DefaultLabor.png";
                        case TicketItemTypes.ServiceAgreement: return "DefaultServiceAgreementItem.png";
                        default: return "DefaultService.png";
                    }
                }
            }
        }
        [JsonIgnore]
        public string GridItemImageUrl
        {
            get
            {
                // Unlike ItemImageUrl, this has no default image, so it may return null or empty.
                return ImageUrl;
            }
        }
        /// <summary>
        /// Gets or sets the category id.
        /// </summary>
        /// <value>The category id.</value>
        public string CategoryId { get; set; }

        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>The quantity.</value>
        public decimal Quantity
        {
            get
            {
                return _quantity;
            }
            set
            {
                // Keeps the sign and scale as given. QuantityValue is a separate field and does
                // not follow Quantity.
                _quantity = value;
                OnPropertyChanged(nameof(Quantity));
            }
        }
        public decimal QuantityValue
        {
            get
            {
                return _quantityValue;
            }
            set
            {
                // Stored as an absolute value, so -3 becomes 3 and -0.5 becomes 0.5.
                _quantityValue = Math.Abs(value);
                OnPropertyChanged(nameof(QuantityValue));
            }
        }

        /// <summary>
        /// Gets or sets the inventory item id.
        /// </summary>
        /// <value>The inventory item id.</value>
        public string InvItemId { get; set; }

        /// <summary>
        /// Gets or sets the standard price.
        /// </summary>
        /// <value>The standard price.</value>
        public decimal StandardPrice { get; set; }

        /// <summary>
        /// Gets or sets the agreement price.
        /// </summary>
        /// <value>The agreement price.</value>
        decimal? agreementPrice;
        public decimal? AgreementPrice
        {
            get
            {
                return agreementPrice;
            }
            set
            {
                agreementPrice = value;
                OnPropertyChanged(nameof(AgreementPrice));
                // CalculatedPrice depends on AgreementPrice, so its binding is refreshed here. The
                // name is a literal string, so renaming CalculatedPrice requires updating it too.
                // Changing StandardPrice raises nothing.
                OnPropertyChanged("CalculatedPrice");
            }
        }

        /// <summary>
        /// Gets the standar price double.
        /// </summary>
        /// <value>The standar price double.</value>
        [JsonIgnore]
        public decimal StandardPriceDouble
        {
            get
            {
                // Returns the same value as StandardPrice and is left out of JSON.
                return StandardPrice;
            }
        }

        /// <summary>
        /// Gets the calculated price.
        /// </summary>
        /// <value>The calculated price.</value>
        [JsonIgnore]
        public decimal CalculatedPrice
        {
            get
            {
                // Any agreement price of zero or more overrides StandardPrice. With StandardPrice
                // 50, an AgreementPrice of 0 gives 0, while null or -1 gives 50.
                return AgreementPrice.HasValue && Convert.ToDecimal(AgreementPrice) >= 0 ? Convert.ToDecimal(AgreementPrice) : StandardPrice;
            }
        }

        /// <summary>
        /// Gets or sets the UOM.
        /// </summary>
        /// <value>The UOM.</value>
        public UOM UOM { get; set; }

        /// <summary>
        /// Gets or sets the type of the item.
        /// </summary>
        /// <value>The type of the item.</value>
		public int ItemType { get; set; }

        /// <summary>
        /// Gets or sets the category path.
        /// </summary>
        /// <value>The category path.</value>
        public string CategoryPath { get; set; }

        /// <summary>
        /// Gets or sets the currency ID.
        /// </summary>
        /// <value>The currency ID.</value>
        public Guid? CurrencyID { get; set; }

        /// <summary>
        /// Gets or sets the standard cost.
        /// </summary>
        /// <value>The standard cost.</value>
        public decimal StandardCost { get; set; }

        bool isSelected;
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

        public bool IsQOHVisible
        {
            get
            {
                // Quantity on hand is shown only for material items.
                return ItemType == TicketItemTypes.Material;
            }
        }

        /// <summary>
        /// The highlight strings are display-only and never serialized.
        /// </summary>
        [JsonIgnore]
        Xamarin.Forms.FormattedString highlightItemNo;
        [JsonIgnore]
        public Xamarin.Forms.FormattedString HighlightedItemNo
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
        Xamarin.Forms.FormattedString highlightDescription;
        [JsonIgnore]
        public Xamarin.Forms.FormattedString HighlightedDescription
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
        public string QtyUOMCode
        {
            get
            {
                // F0 rounds Quantity to whole units, so 2.4 with code EA shows "2 EA". A null UOM
                // leaves "2 " with a trailing space.
                return $"{Quantity:F0}" + " " + UOM?.Code;
            }
        }

        /// <summary>
        /// Left out of JSON serialization.
        /// </summary>
        [JsonIgnore]
        public int AutomationIndex { get; set; }
    }
}
