/*
 * SQLite table for a supplier offer on an item, linked to ComponentItem by item_name, which is
 * required. Price, currency, purchase minimum and purchase multiple are stored as strings of up to
 * 45 characters, and pref_supplier marks the preferred offer. Nothing in the schema limits an item
 * to one preferred supplier.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class Supplier
    {
		//==========================================================================
		[PrimaryKey, AutoIncrement]
        public int supplier_id { get; set; }

		[NotNull, MaxLength(45)]
		public string supplier_name { get; set; }

		[NotNull, MaxLength(45)]
		public string purch_uom { get; set; }

		[NotNull]
		public bool pref_supplier { get; set; }

		[NotNull, MaxLength(45)]
		public string purch_min { get; set; }

		[NotNull, MaxLength(45)]
		public string purch_mult { get; set; }

		[NotNull, MaxLength(45)]
		public string price { get; set; }

		[NotNull, MaxLength(45)]
		public string currency { get; set; }

		[NotNull, ForeignKey(typeof(ComponentItem))]
		public string item_name { get; set; }

		[MaxLength(256)]
		public string supplier_item_name { get; set; }

		//==========================================================================
		public Supplier() { }
	}
}
