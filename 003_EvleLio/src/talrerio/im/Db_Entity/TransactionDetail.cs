/*
 * Local SQLite table row for one line of an offline transaction, tied to its parent
 * OfflineTransaction through transaction_id. Its four child lists use CascadeOperation.All, so
 * SQLiteNetExtensions' WithChildren calls write, read and delete references, UDF values, bundle
 * components and lines together with the row.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;

//	handles the transaction details tables for storing transaction details locally

namespace talrerio.im.Db_Entity
{
    public class TransactionDetail
	{
		//==========================================================================

		[PrimaryKey, NotNull, AutoIncrement]
		public int trans_detail_id { get; set; }

		/// <summary>
		/// The foreign key is an int that must match an existing OfflineTransaction id.
		/// </summary>
		[NotNull, ForeignKey(typeof(OfflineTransaction))]
		public int transaction_id { get; set; }

		/// <summary>
		/// MaxLength sets the declared column size; SQLite itself does not reject or cut off longer
		/// text.
		/// </summary>
		[MaxLength(256)]
		public string issue_to { get; set; }

		[MaxLength(256)]
		public string returned_by { get; set; }

		[MaxLength(45)]
		public string loc_mnemonic { get; set; }

		[MaxLength(256)]
		public string item_name { get; set; }

		public int qty { get; set; }

		[MaxLength(1024)]
		public string note { get; set; }

		[MaxLength(256)]
		public string user_name { get; set; }

		[MaxLength(45)]
		public string map { get; set; }

		[MaxLength(45)]
		public string req_num { get; set; }

		public DateTime due_date { get; set; }

		[MaxLength(256)]
		public string req_type { get; set; }

		/// <summary>
		/// The child lists stay null on a new instance until assigned or loaded with children.
		/// </summary>
		[OneToMany(CascadeOperations = CascadeOperation.All)]
		public List<OfflineReferences> refs { get; set; }

		[OneToMany(CascadeOperations = CascadeOperation.All)]
		public List<OfflineUdf> udfs { get; set; }

		[OneToMany(CascadeOperations = CascadeOperation.All)]
		public List<OfflineBundleComponent> offline_Bundle_Components { get; set; }

		[OneToMany(CascadeOperations = CascadeOperation.All)]
		public List<OfflineLine> offline_Lines { get; set; }

		//==========================================================================

		public TransactionDetail() 
		{
			
		}
	}
}
