/*
 * A tax group with its list of tax codes and bindable totals and UI flags. GroupTax, AppliedTax,
 * IsOpenPopup and IsSelected notify bound views. The remaining identifying fields are plain
 * properties.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class TaxGroupDTO : BindableObject
    {
        #region Private Variables
        decimal _groupTax;
        decimal appliedTaxAmt;
        bool _isOpenPopup;
        bool _isSelected;
        #endregion

        #region Public Properties
        public Guid ID { get; set; }
        public Guid? CompanyId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Not created by this class, so it stays null until assigned.
        /// </summary>
        public List<TaxCodeDTO> TaxCodes { get; set; }
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        [JsonIgnore]
        public int AutomationIndex { get; set; }
        /// <summary>
        /// Stored as given; it is not computed here from TaxCodes.
        /// </summary>
        public decimal GroupTax
        {
            get { return _groupTax; }
            set
            {
                _groupTax = value;
                OnPropertyChanged("GroupTax");
            }
        }

        public decimal AppliedTax
        {
            get { return appliedTaxAmt; }
            set
            {
                appliedTaxAmt = value;
                OnPropertyChanged("AppliedTax");
            }
        }

        /// <summary>
        /// Flag that notifies bound views, used alongside IsSelected to drive the group's popup and
        /// selection state.
        /// </summary>
        public bool IsOpenPopup
        {
            get { return _isOpenPopup; }
            set
            {
                _isOpenPopup = value;
                OnPropertyChanged("IsOpenPopup");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }


        #endregion
    }
}
