/*
 * Models a warranty definition and works out when a warranty installed on a given date runs out.
 * Setting InstallDate recalculates ExpirationDate from DurationCode and DurationValue, so those
 * two must be set before InstallDate for the result to use them. The constructor sets InstallDate
 * to the current UTC time while the duration is still empty, which leaves the expiration one day
 * before that time.
 */
using FSMobileApp.ViewModels.Base;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class WarrantyType : BindableObject
    {
        private DateTime installDate;
        private DateTime expirationDate;

        public WarrantyType()
        {
            InstallDate = DateTime.UtcNow;
        }
        public Guid ID { get; set; }

        public Guid WarrantyTypeID { get; set; }

        public Guid CompanyID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public Guid DurationTypeID { get; set; }

        public int DurationValue { get; set; }

        public bool LifetimeWarranty { get; set; }

        public Guid UsedInID { get; set; }

        public bool Active { get; set; }

        public DateTime? DeleteDate { get; set; }

        public string DurationType { get; set; }

        public string DurationCode { get; set; }

        public DateTime InstallDate
        {
            get
            {
                return this.installDate;
            }
            set
            {
                this.installDate = value;
                this.OnPropertyChanged(nameof(InstallDate));
                // The expiration is the last day covered, one day before the period ends. For
                // example, DurationCode "months" with DurationValue 3 turns an install on the 10th
                // of a month into an expiration on the 9th, three months later. "quarters" counts
                // three months per unit. Any other code, including null, gives the day before the
                // install date.
                switch (DurationCode)
                {
                    case "days":
                        ExpirationDate = InstallDate.AddDays(DurationValue).Subtract(TimeSpan.FromDays(1));
                        break;
                    case "quarters":
                        ExpirationDate = InstallDate.AddMonths(DurationValue * 3).Subtract(TimeSpan.FromDays(1));
                        break;
                    case "months":
                        ExpirationDate = InstallDate.AddMonths(DurationValue).Subtract(TimeSpan.FromDays(1));
                        break;
                    case "years":
                        ExpirationDate = InstallDate.AddYears(DurationValue).Subtract(TimeSpan.FromDays(1));
                        break;
                    default:
                        ExpirationDate = InstallDate.Subtract(TimeSpan.FromDays(1));
                        break;
                }
                this.OnPropertyChanged(nameof(ExpirationDate));
            }
        }

        /// <summary>
        /// Can also be set directly, but the next InstallDate assignment overwrites it.
        /// </summary>
        public DateTime ExpirationDate
        {
            get
            {
                return this.expirationDate;
            }
            set
            {
                this.expirationDate = value;
                this.OnPropertyChanged(nameof(ExpirationDate));
            }
        }

        public int AutomationIndex { get; set; }
    }
}
