/*
 * Represents a price-book line that links an item to its prices, tax and discount flags and edit
 * permissions. The constructor starts Prices as an empty list, so callers can add to it without a
 * null check. CategoryPath reads through Item and returns null when no item is attached.
 */
using FSMobileApp.ViewModels.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FSMobileApp.Models.Ticket
{
    public class PriceBookLineItem 
    {
        public PriceBookLineItem()
        {
            Prices = new List<Price>();
        }
        public bool IsPriceEditAllowed { get; set; }
        public bool IsDescriptionEditAllowed { get; set; }
        public bool IsDiscountExcluded { get; set; }
        public PriceBookItem Item { get; set; }
        public bool IsTaxable { get; set; }
        public List<Price> Prices { get; set; }
        public Guid ID { get; set; }
        public Guid? LocationID { get; set; }
        public bool IsDirty { get; set; }

        public string CategoryPath
        {
            get
            {
                return Item?.CategoryPath;
            }
        }
        public Guid CategoryID { get; set; }
    }

    public class Price 
    {
        /// <summary>
        /// A double here, while PriceBookItem holds its prices as decimal, so converting between
        /// them can lose precision.
        /// </summary>
        public double Amount { get; set; }
        public Guid? PriceBucketID { get; set; }
        public Guid? ID { get; set; }
        public bool IsDirty { get; set; }
    }
}
