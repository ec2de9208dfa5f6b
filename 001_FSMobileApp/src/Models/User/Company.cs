/*
 * Plain company record linked to a user ID; IsCrediCardPaymentEnabled starts false, so card
 * payment stays off unless the data sets it.
 */
using System;

namespace FSMobileApp.Models.User
{
    public class Company
    {
        public Company()
        {
        }

        public string CompanyName { get; set; }
		public string Divisions { get; set; }
		public string Users { get; set; }

        public Guid ID { get; set; }
        
        public bool IsDirty { get; set; }
        public Guid UserID { get; set; }

        public bool IsCrediCardPaymentEnabled { get; set; } = false;
    }
}
