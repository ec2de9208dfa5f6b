/*
 * Represents one piece of job-site equipment for an edit form. Four text fields (manufacturer
 * name, model number, category type and approximate year) copy every assigned value into a
 * matching ValidatableObject<string>, so validation sees what the view shows. Those validators are
 * created by field initializers, which run before the constructor, so the setters can write to
 * them without null checks. The constructor stamps InstallDate with the current UTC time and marks
 * the item active. The validators and AutomationIndex are excluded from JSON.
 */
using FSMobileApp.Validations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class Equipment : BindableObject
    {
        /// <summary>
        /// Runs after the field initializers, so the validators already exist here. InstallDate is
        /// in UTC, not local time.
        /// </summary>
        public Equipment()
        {
            InstallDate = DateTime.UtcNow;
            IsActive = true;
        }

        public Guid? ID { get; set; }
        public bool IsActive { get; set; }
        public Guid? JobSiteID { get; set; }
        public Guid PriceBookID { get; set; }
        public Guid? ManufacturerID { get; set; }
        public Guid? CategoryID { get; set; }
        public DateTime InstallDate { get; set; }
        public Guid? InstalledByID { get; set; }
        public string Size { get; set; }
        public Guid? UnitOfMeasureID { get; set; }
        public string Location { get; set; }
        public string Note { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime? DeleteDate { get; set; }
        public List<EquipmentWarranty> EquipmentWarranties { get; set; }
        public IList<ServiceAgreementEquipment> ServiceAgreementEquipments { get; set; }

        string serialNo;
        public string SerialNumber
        {
            get
            {
                return serialNo;
            }
            set
            {
                serialNo = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        string manufacturerName;
        public string ManufacturerName
        {
            get
            {
                return manufacturerName;
            }
            set
            {
                manufacturerName = value;
                // Keeps the validator in step with the property. If ManufacturerNameValidate is
                // replaced later, the new validator lacks this value until the next assignment.
                ManufacturerNameValidate.Value = manufacturerName;
                OnPropertyChanged(nameof(ManufacturerName));
            }
        }

        string modelNumber;
        public string ModelNumber
        {
            get
            {
                return modelNumber;
            }
            set
            {
                modelNumber = value;
                // Copies the value into the validator, as ManufacturerName does.
                ModelNumberValidate.Value = modelNumber;
                OnPropertyChanged(nameof(ModelNumber));
            }
        }

        string equipmentCategoryType;
        public string EquipmentCategoryType
        {
            get
            {
                return equipmentCategoryType;
            }
            set
            {
                equipmentCategoryType = value;
                // Copies the value into the validator, as ManufacturerName does.
                EquipmentCategoryTypeValidate.Value = equipmentCategoryType;
                OnPropertyChanged(nameof(EquipmentCategoryType));
            }
        }

        /// <summary>
        /// The field initializer sets the year text directly and bypasses the setter. So
        /// ApproximateYearValidate.Value keeps its default until ApproximateYear is assigned. The
        /// year is taken from UTC, so near New Year it can differ from the local year.
        /// </summary>
        string approximateYear = Convert.ToString(DateTime.UtcNow.Year);
        public string ApproximateYear
        {
            get
            {
                return approximateYear;
            }
            set
            {
                approximateYear = value;
                // Only assignments through this setter reach the validator.
                ApproximateYearValidate.Value = approximateYear;
                OnPropertyChanged(nameof(ApproximateYear));
            }
        }

        bool isPreviouslyLinked;
        public bool IsPreviouslyLinked
        {
            get
            {
                return isPreviouslyLinked;
            }
            set
            {
                isPreviouslyLinked = value;
                OnPropertyChanged(nameof(IsPreviouslyLinked));
            }
        }

        bool isOpenPopup;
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

        /// <summary>
        /// Excluded from JSON, so it keeps whatever value the client sets.
        /// </summary>
        [JsonIgnore]
        public int AutomationIndex { get; set; }

        #region Validation Properties
        /// <summary>
        /// Manufacturer Name
        /// </summary>
        [JsonIgnore]
        ValidatableObject<string> _ManufacturerNameValidate = new ValidatableObject<string>();
        /// <summary>
        /// The setter swaps the whole validator and notifies. It does not copy the current
        /// ManufacturerName into the new object.
        /// </summary>
        [JsonIgnore]
        public ValidatableObject<string> ManufacturerNameValidate
        {
            get { return _ManufacturerNameValidate; }
            set
            {
                _ManufacturerNameValidate = value;
                OnPropertyChanged(nameof(ManufacturerNameValidate));
            }
        }

        /// <summary>
        /// Model Number
        /// </summary>
        [JsonIgnore]
        ValidatableObject<string> _ModelNumberValidate = new ValidatableObject<string>();
        /// <summary>
        /// Replacing this validator does not copy the current ModelNumber into it.
        /// </summary>
        [JsonIgnore]
        public ValidatableObject<string> ModelNumberValidate
        {
            get
            {
                return _ModelNumberValidate;
            }
            set
            {
                _ModelNumberValidate = value;
                OnPropertyChanged(nameof(ModelNumberValidate));
            }
        }

        /// <summary>
        /// Category Type
        /// </summary>
        [JsonIgnore]
        ValidatableObject<string> _EquipmentCategoryTypeValidate = new ValidatableObject<string>();
        /// <summary>
        /// Replacing this validator does not copy the current EquipmentCategoryType into it.
        /// </summary>
        [JsonIgnore]
        public ValidatableObject<string> EquipmentCategoryTypeValidate
        {
            get
            {
                return _EquipmentCategoryTypeValidate;
            }
            set
            {
                _EquipmentCategoryTypeValidate = value;
                OnPropertyChanged(nameof(EquipmentCategoryTypeValidate));
            }
        }

        /// <summary>
        /// Approximate Year
        /// </summary>
        [JsonIgnore]
        ValidatableObject<string> _ApproximateYearValidate = new ValidatableObject<string>();
        /// <summary>
        /// Replacing this validator does not copy the current ApproximateYear into it.
        /// </summary>
        [JsonIgnore]
        public ValidatableObject<string> ApproximateYearValidate
        {
            get
            {
                return _ApproximateYearValidate;
            }
            set
            {
                _ApproximateYearValidate = value;
                OnPropertyChanged(nameof(ApproximateYearValidate));
            }
        }

        #endregion
    }
}
