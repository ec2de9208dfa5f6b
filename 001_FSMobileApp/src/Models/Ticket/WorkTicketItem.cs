/*
 * Represents one line item on a work ticket, bound to a list view, with its pricing, status, image
 * and display toggles. Setting ActualSellingPrice or Quantity calls SetTotalPrice, which writes
 * TotalPrice. The TotalPrice setter ignores the value passed in, recomputes price times quantity,
 * and rebuilds the SubTotalAmount text. CalculateSellingPrice chooses a selling price from the
 * item type, price and agreement price and sets IsPriceChanged, but does not assign
 * ActualSellingPrice itself. The image properties fall back to default images for each item type
 * when no image path is set.
 */
using FSMobileApp.Helpers;
using FSMobileApp.Services.Logger;
using FSMobileApp.Validations;
using FSMobileApp.ViewModels.Base;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using EvleLio.Utils;

namespace FSMobileApp.Models.Ticket
{
    public class WorkTicketItem : BindableObject
    {
        /// <summary>
        /// The description toggle starts collapsed at the default two lines, and the note toggle
        /// starts collapsed at four lines. CategoryPath and the equipment link list start non-null,
        /// so callers can read them and add to them without checks.
        /// </summary>
        public WorkTicketItem()
        {
            DescriptopnToggle = new ToggleText();
            NoteToggle = new ToggleText() { Expand = false, MaxLines = 4 };
            CategoryPath = string.Empty;
            EquipmentPriceBookItemLites = new List<ItemLinkedEquipment>();
        }
        public Guid ID { get; set; }

        public Guid TicketID { get; set; }

        public string CategoryPath { get; set; }

        public Guid CategoryID { get; set; }

        public Guid? ConvertedFromEstimateID { get; set; }

        private int lineCounter;

        public int LineCounter
        {
            get { return lineCounter; }
            set
            {
                lineCounter = value;
                OnPropertyChanged(nameof(LineCounter));
            }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public decimal StandardPrice { get; set; }

        private decimal actualSellingPrice;

        /// <summary>
        /// Each assignment recomputes TotalPrice using the current Quantity, so the order in which
        /// price and quantity are set does not matter.
        /// </summary>
        public decimal ActualSellingPrice
        {
            get { return actualSellingPrice; }
            set
            {
                actualSellingPrice = value;
                OnPropertyChanged(nameof(ActualSellingPrice));
                SetTotalPrice();
            }
        }

        /// <summary>
        /// Service agreement items always sell at StandardPrice and leave IsPriceChanged as it was.
        /// Other items use a non-negative AgreementPrice only while Price still equals
        /// StandardPrice. For example, Price 50, StandardPrice 50 and AgreementPrice 40 gives 40
        /// with IsPriceChanged false, while Price 45 gives 45 with IsPriceChanged true. A null or
        /// negative AgreementPrice also falls back to Price and sets IsPriceChanged to true.
        /// </summary>
        public decimal CalculateSellingPrice()
        {
            // This local shadows the actualSellingPrice field, so the result is only returned.
            // Callers have to assign it to ActualSellingPrice themselves for the total to follow.
            decimal actualSellingPrice = 0;
            if (ItemType == WorkTicketItemType.ServiceAgreement)
            {
                actualSellingPrice = StandardPrice;
            }
            else
            {
                if (Price == StandardPrice && (AgreementPrice != null && AgreementPrice >= 0))
                {
                    actualSellingPrice = Convert.ToDecimal(AgreementPrice);
                    IsPriceChanged = false;
                }
                else
                {
                    actualSellingPrice = Price;
                    IsPriceChanged = true;
                }
            }
            return actualSellingPrice;
        }

        private bool isPriceChanged;

        public bool IsPriceChanged
        {
            get { return isPriceChanged; }
            set
            {
                isPriceChanged = value;
                OnPropertyChanged(nameof(IsPriceChanged));
            }
        }

        private decimal? agreementPrice;

        public decimal? AgreementPrice
        {
            get { return agreementPrice; }
            set
            {
                agreementPrice = value;
                OnPropertyChanged(nameof(AgreementPrice));
            }
        }

        private decimal price;

        public decimal Price
        {
            get { return price; }
            set
            {
                price = value;
                OnPropertyChanged(nameof(Price));
            }
        }

        private decimal quantity;

        public decimal Quantity
        {
            get { return quantity; }
            set
            {
                // Negative input is stored as its absolute value, so -2 becomes 2, before the
                // total is recomputed.
                quantity = Math.Abs(value);
                OnPropertyChanged(nameof(Quantity));
                SetTotalPrice();
            }
        }

        private decimal totalPrice;

        public decimal TotalPrice
        {
            get { return totalPrice; }
            set
            {
                // The value passed in is discarded and the product is recomputed. For example,
                // Quantity 2.5 and ActualSellingPrice 40 give 100 and the label " 2.5 x 40.00",
                // with the currency symbol and number format taken from the current culture.
                totalPrice = ActualSellingPrice * Quantity;
                SubTotalAmount = " " + Quantity.ToString() + " x " + string.Format("{0:C}", this.ActualSellingPrice);
                OnPropertyChanged(nameof(TotalPrice));
            }
        }

        private string note;

        public string Note
        {
            get { return note; }
            set
            {
                note = value;
                // Keeps NoteVisible in step with the note: true only for a non-empty note.
                NoteVisible = !string.IsNullOrEmpty(Note);
                OnPropertyChanged(nameof(Note));
                OnPropertyChanged(nameof(NoteVisible));
            }
        }

        private bool noteVisible;

        public bool NoteVisible
        {
            get { return noteVisible; }
            set
            {
                noteVisible = value;
                OnPropertyChanged(nameof(NoteVisible));
            }
        }

        private bool isOpenPopup;
        public bool IsOpenPopup
        {
            get
            {
                return isOpenPopup;
            }
            set
            {
                isOpenPopup = value;
                OnPropertyChanged(nameof(IsOpenPopup));
            }
        }

        private int keylineCounter;
        public int KeyLineCounter
        {
            get { return keylineCounter; }
            set
            {
                keylineCounter = value;
                OnPropertyChanged(nameof(KeyLineCounter));
            }
        }

        private string workStatusName;
        public string WorkStatusName
        {
            get { return workStatusName; }
            set
            {
                workStatusName = value;
                OnPropertyChanged(nameof(WorkStatusName));
            }
        }

        public Guid? StatusID { get; set; }

        public Guid? ServiceAgreementID { get; set; }

        public string StatusName { get; set; }

        public string StatusCode { get; set; }

        public Guid? WorkStatusID { get; set; }

        public string WorkStatusCode { get; set; }

        /// <summary>
        /// Compared against WorkTicketItemType constants to choose the pricing rule and the default
        /// image.
        /// </summary>
        public int ItemType { get; set; }

        public Guid PriceBookItemID { get; set; }

        public string ImagePath { get; set; }

        public bool IsUsedToOverridePrice { get; set; }

        public string ImagePathUrl
        {

            // A stored ImagePath takes priority. Otherwise the item type picks a bundled default
            // image, and unknown types use the service image.
            get
            {
                if (!string.IsNullOrEmpty(ImagePath))
                {
                    return ImagePath;
                }

                switch (ItemType)
                {
                    case WorkTicketItemType.Material:
                        return "DefaultMaterial.png";
                    case WorkTicketItemType.Labor:
                        return "DefaultLabor.png";
                    case WorkTicketItemType.Service:
                        return "DefaultService.png";
                    case WorkTicketItemType.ServiceAgreement:
                        return "DefaultServiceAgreementItem.png";
                    default:
                        return "DefaultService.png";
                }
            }

        }

        public string ThumbnailImagePathUrl
        {

            // Uses the same fallback as ImagePathUrl, but a stored path is first turned into its
            // thumbnail path by Common.GetImageThumbnail.
            get
            {
                if (!string.IsNullOrEmpty(ImagePath))
                {
                    return EvleLio.Utils.Common.GetImageThumbnail(ImagePath);
                }

                switch (ItemType)
                {
                    case WorkTicketItemType.Material:
                        return "DefaultMaterial.png";
                    case WorkTicketItemType.Labor:
                        return "DefaultLabor.png";
                    case WorkTicketItemType.Service:
                        return "DefaultService.png";
                    case WorkTicketItemType.ServiceAgreement:
                        return "DefaultServiceAgreementItem.png";
                    default:
                        return "DefaultService.png";
                }
            }

        }

        public string OriginalImageFilePath { get; set; }


        public Guid ItemID { get; set; }

        public string ItemNumber { get; set; }

        public bool IsPriceEditAllowed { get; set; }

        public bool IsDescriptionEditAllowed { get; set; }

        public bool IsDiscountExcluded { get; set; }

        public bool IsAgreementExcluded { get; set; }

        public bool IsTaxable { get; set; }

        public Guid? IssueUOMID { get; set; }

        public string IssueUOMName { get; set; }

        public string IssueUOMCode { get; set; }

        public decimal? OriginalPrice { get; set; }

        private bool isLinkToParentSelected;
        public bool IsLinkToParentSelected
        {
            get
            {
                return isLinkToParentSelected;
            }
            set
            {
                isLinkToParentSelected = value;
                // Sets IsRadioButtonSelected to the same value, so the radio button follows this
                // flag. Setting IsRadioButtonSelected on its own does not change this flag.
                IsRadioButtonSelected = value;
                OnPropertyChanged(nameof(IsLinkToParentSelected));
            }
        }

        private bool isRadioButtonSelected;
        public bool IsRadioButtonSelected
        {
            get
            {
                return isRadioButtonSelected;
            }
            set
            {
                isRadioButtonSelected = value;
                OnPropertyChanged(nameof(IsRadioButtonSelected));
            }
        }

        private void SetTotalPrice()
        {
            // Passes in the product, although the TotalPrice setter recomputes it anyway. It is
            // called after either price or quantity changes.
            TotalPrice = ActualSellingPrice * Quantity;
        }

        private string _SubTotalAmount;
        public string SubTotalAmount
        {
            get
            {
                return _SubTotalAmount;
            }
            set
            {
                _SubTotalAmount = value;
                OnPropertyChanged(nameof(SubTotalAmount));
            }
        }

        private ToggleText descriptopnToggle;

        public ToggleText DescriptopnToggle
        {
            get { return descriptopnToggle; }
            set
            {
                descriptopnToggle = value;
                this.OnPropertyChanged(nameof(DescriptopnToggle));
            }
        }

        private ToggleText noteToggle;

        public ToggleText NoteToggle
        {
            get { return noteToggle; }
            set
            {
                noteToggle = value;
                this.OnPropertyChanged(nameof(NoteToggle));
            }
        }

        private bool newItem;

        public bool NewItem
        {
            get { return newItem; }
            set
            {
                newItem = value;
                this.OnPropertyChanged(nameof(NewItem));
            }
        }

        /// <summary>
        /// Equipment records linked to this item; the constructor starts it as an empty list.
        /// </summary>
        public List<ItemLinkedEquipment> EquipmentPriceBookItemLites { get; set; }

        private bool itemEdited;

        public bool ItemEdited
        {
            get { return itemEdited; }
            set
            {
                itemEdited = value;
                this.OnPropertyChanged(nameof(ItemEdited));
            }
        }

        public bool IsEstimate
        {
            // True whenever the item records the estimate it was converted from.
            get { return ConvertedFromEstimateID != null; }
        }
    }
}
