/*
 * One payment line under a Payment, linked by PaymentID, holding the amount, the payer, check or
 * account details, and the chosen payment type by ID, name and code.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace EvleLio.Entity.FS
{
    public class PaidDetail
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public DateTime DateTime { get; set; }
        public string Comment { get; set; }
        public decimal Amount { get; set; }
        public decimal EndTotalPayment { get; set; }
        public string PayerName { get; set; }
        public string CheckNumber { get; set; }
        public string Account { get; set; }
        /// <summary>
        /// The card's security code and expiry are not stored on the device.
        /// </summary>
        [Ignore]
        public string CVV { get; set; }
        public string PostalCode { get; set; }
        /// <summary>
        /// [Ignore] keeps this out of the table, so after a save and reload it comes back null.
        /// </summary>
        [Ignore]
        public string Expiery { get; set; }
        public Guid? PaymentTypeID { get; set; }
        public string PaymentTypeName { get; set; }
        public string PaymentTypeCode { get; set; }

        /// <summary>
        /// This is not nullable, so every detail row names its Payment.
        /// </summary>
        [ForeignKey(typeof(Payment))]
        public Guid PaymentID { get; set; }
    }
}
