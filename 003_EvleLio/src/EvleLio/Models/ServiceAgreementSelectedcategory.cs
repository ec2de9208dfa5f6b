/*
 * Pairs a service-agreement item with a category and an item number, and holds the discount as a
 * double.
 */
using System;

namespace EvleLio.Models
{
    public class ServiceAgreementSelectedcategory
    {
        public Guid ServiceAgreementItemId { get; set; }
        public Guid CategoryID { get; set; }
        public string ItemNumber { get; set; }
        public double Discount { get; set; }
    }
}
