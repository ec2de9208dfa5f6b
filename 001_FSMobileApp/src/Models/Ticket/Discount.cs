using System;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
   /// <summary>
   /// Represents a bindable discount option. Name, Amount, AppliedDiscount, IsSelected and
   /// IsOpenPopup raise change events; the other members are plain. The unit comes from Type.Code.
   /// Exactly "dollar" means a fixed amount, and anything else, including a null Type, is treated
   /// as a percentage. DiscountAmount and DiscountPercent split on that test, so exactly one of
   /// them is non-empty.
   /// </summary>
   public class Discount : BindableObject
    {
        string name;
        decimal amount;
        decimal appliedDiscountAmt;
        bool isSelected;
        bool _isOpenPopup;

        public string ID { get; set; }
        public string CompanyID { get; set; }
        public Guid? TypeID { get; set; }
        public CodeTypeSystem Type { get; set; }
        public bool IsAmountEditable { get; set; }
        public bool IsNameEditable { get; set; }
        /// <summary>
        /// Has no setter and always returns false.
        /// </summary>
        public bool IsCustomDiscount { get { return false; } }
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        /// <summary>
        /// Setting Amount does not notify DiscountAmount or DiscountPercent. Bindings to those
        /// labels refresh only when something else raises them.
        /// </summary>
        public decimal Amount
        {
            get
            {
                return amount;
            }
            set
            {
                amount = value;
                OnPropertyChanged(nameof(Amount));
            }
        }
        public string DiscountAmount
        {
            get
            {
                // The comparison is case-sensitive, so "Dollar" falls to the percent form. Amount
                // 5 gives "$5".
                if (Type?.Code == "dollar")
                {
                    return ("$" + Amount.ToString());
                }
                return "";
            }
        }
        public string DiscountPercent
        {
            get
            {
                // A null Type or any code other than "dollar" lands here. Amount 10.5 gives
                // "10.5%".
                if (Type?.Code != "dollar")
                {
                    return (Amount.ToString() + "%");
                }
                return "";
            }
        }

        /// <summary>
        /// Stored apart from Amount. Nothing here computes it, so the code that applies the
        /// discount must set it.
        /// </summary>
        public decimal AppliedDiscount
        {
            get
            {
                return appliedDiscountAmt;
            }
            set
            {
                appliedDiscountAmt = value;
                OnPropertyChanged(nameof(AppliedDiscount));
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

        public bool IsOpenPopup
        {
            get
            {
                return _isOpenPopup;
            }
            set
            {
                _isOpenPopup = value;
                OnPropertyChanged(nameof(IsOpenPopup));
            }
        }
        public int AutomationIndex { get; set; }
    }
}
