/*
 * Represents one payment recorded against a work order and bound to a payment form. Each editable
 * card or check field (PayerName, Account, CheckNumber, Expiery, PostalCode, CVV) copies its new
 * value into a matching ValidatableObject before raising change notification, so validation runs
 * on the same value the form shows. Type, DateText and CheckNum are read-only display strings
 * derived from the stored fields. The validation objects and AutomationIndex are excluded from
 * JSON, while Datetime is serialized under the name DateTime.
 */
using FSMobileApp.Validations;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class PaidDetail : BindableObject
    {

        /// <summary>
        /// Defaults the payment date to the current UTC time. It also creates empty PaymentType and
        /// WorkTicketPayment objects, so bindings to their members have a non-null target.
        /// </summary>
        public PaidDetail()
        {
            Datetime = DateTime.UtcNow;
            PaymentType = new CodeTypeSystem();
            WorkTicketPayment = new WorkTicketPayment();
        }

        public Guid ID { get; set; }

        /// <summary>
        /// Mapped to the JSON name DateTime. It is nullable, so DateText returns null when it is
        /// cleared.
        /// </summary>
        [JsonProperty("DateTime")]
        public DateTime? Datetime { get; set; }

        private string _Comment;
        public string Comment
        {
            get { return _Comment; }
            set
            {
                _Comment = value;
                OnPropertyChanged(nameof(Comment));
            }
        }

        private decimal _amount;
        public decimal Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                OnPropertyChanged(nameof(Amount));
            }
        }

        /// <summary>
        /// A double, unlike the decimal Amount; it is a plain property and raises no change
        /// notification.
        /// </summary>
        public double EndTotalPayment { get; set; }

        private string _payerName;
        public string PayerName
        {
            get { return _payerName; }
            set
            {
                // Values longer than 100 characters are cut to their first 100. For example, 130
                // characters gives a difference of 30, and Remove(100) keeps indexes 0 to 99. A
                // null value skips this check and is stored as null.
                if (value?.Length > 100)
                {
                    int difference = value.Length - 100; ;
                    _payerName = value = value?.Remove(value.Length - difference);
                }
                _payerName = value;
                // Relies on the validation object created by the field initializer, which runs
                // before the constructor. The object therefore receives the already trimmed name.
                PayerNameValidate.Value = _payerName;
                OnPropertyChanged(nameof(PayerName));
            }
        }

        public Guid PaymentTypeID { get; set; }

        public string PaymentTypeName { get; set; }

        public string PaymentTypeCode { get; set; }

        public CodeTypeSystem PaymentType { get; set; }

        public Guid PaymentID { get; set; }

        public Guid? WorkOrderID { get; set; }

        public WorkTicketPayment WorkTicketPayment { get; set; }

        private string _Account;
        public string Account
        {
            get { return _Account; }
            set
            {
                _Account = value;
                // Each setter writes into its own validation object in the same way, so the
                // matching validator always sees the latest assigned value.
                AccountValidate.Value = _Account;
                OnPropertyChanged(nameof(Account));
            }
        }

        private string _CheckNumber;
        public string CheckNumber
        {
            get { return _CheckNumber; }
            set
            {
                _CheckNumber = value;
                CheckNumberValidate.Value = _CheckNumber;
                OnPropertyChanged(nameof(CheckNumber));
            }
        }

        private string _Expiery;
        public string Expiery
        {
            get { return _Expiery; }
            set
            {
                _Expiery = value;
                ExpieryValidate.Value = _Expiery;
                OnPropertyChanged(nameof(Expiery));
            }
        }

        private string _PostalCode;
        public string PostalCode
        {
            get { return _PostalCode; }
            set
            {
                _PostalCode = value;
                PostalCodeValidate.Value = _PostalCode;
                OnPropertyChanged(nameof(PostalCode));
            }
        }

        private string _CVV;
        public string CVV
        {
            get { return _CVV; }
            set
            {
                _CVV = value;
                CVVValidate.Value = _CVV;
                OnPropertyChanged(nameof(CVV));
            }
        }

        public string Type
        {
            get
            {
                // Compares with both sides upper-cased, so any casing of "Credit Card" is
                // shortened to "Credit". Any other name, or null, is returned as it is.
                return PaymentTypeName?.ToUpper() == "Credit Card".ToUpper() ? "Credit" : PaymentTypeName;
            }
        }

        public string DateText
        {
            get
            {
                // Uses the fixed month/day/year pattern instead of the culture's default order,
                // and returns null when Datetime has no value.
                return Datetime?.ToString("MM/dd/yyyy");
            }
        }

        public string CheckNum
        {
            get
            {
                // Always carries the "Check # " prefix, so a null CheckNumber still yields the
                // prefix with nothing after it.
                return string.Format("Check # {0}", CheckNumber);
            }
        }

        /// <summary>
        /// Each validation object pairs with one editable property, and that property's setter
        /// writes into it. Replacing the object through this setter leaves it with whatever value
        /// the new object already held, until the property is set again.
        /// </summary>
        [JsonIgnore]
        private ValidatableObject<string> _AccountValidate = new ValidatableObject<string>();
        [JsonIgnore]
        public ValidatableObject<string> AccountValidate
        {
            get
            {
                return _AccountValidate;
            }
            set
            {
                _AccountValidate = value;
                OnPropertyChanged(nameof(AccountValidate));
            }
        }

        /// <summary>
        /// Fed by the PayerName setter after the 100-character trim.
        /// </summary>
        [JsonIgnore]
        private ValidatableObject<string> _PayerNameValidate = new ValidatableObject<string>();

        [JsonIgnore]
        public ValidatableObject<string> PayerNameValidate
        {
            get
            {
                return _PayerNameValidate;
            }
            set
            {
                _PayerNameValidate = value;
                OnPropertyChanged(nameof(PayerNameValidate));
            }
        }

        [JsonIgnore]
        private ValidatableObject<string> _CheckNumberValidate = new ValidatableObject<string>();

        [JsonIgnore]
        public ValidatableObject<string> CheckNumberValidate
        {
            get
            {
                return _CheckNumberValidate;
            }
            set
            {
                _CheckNumberValidate = value;
                OnPropertyChanged(nameof(CheckNumberValidate));
            }
        }

        [JsonIgnore]
        private ValidatableObject<string> _ExpieryValidate = new ValidatableObject<string>();

        [JsonIgnore]
        public ValidatableObject<string> ExpieryValidate
        {
            get
            {
                return _ExpieryValidate;
            }
            set
            {
                _ExpieryValidate = value;
                OnPropertyChanged(nameof(ExpieryValidate));
            }
        }

        [JsonIgnore]
        private ValidatableObject<string> _PostalCodeValidate = new ValidatableObject<string>();

        [JsonIgnore]
        public ValidatableObject<string> PostalCodeValidate
        {
            get
            {
                return _PostalCodeValidate;
            }
            set
            {
                _PostalCodeValidate = value;
                OnPropertyChanged(nameof(PostalCodeValidate));
            }
        }

        [JsonIgnore]
        private ValidatableObject<string> _CVVValidate = new ValidatableObject<string>();

        [JsonIgnore]
        public ValidatableObject<string> CVVValidate
        {
            get
            {
                return _CVVValidate;
            }
            set
            {
                _CVVValidate = value;
                OnPropertyChanged(nameof(CVVValidate));
            }
        }

        [JsonIgnore]
        public int AutomationIndex { get; set; }
    }
}
