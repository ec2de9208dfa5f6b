/*
 * Local SQLite table of user-defined field definitions: each row names a field, marks it required
 * or not, gives its data type and description, and belongs to a company.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class Udf
	{
        //==========================================================================
		[NotNull, PrimaryKey, AutoIncrement]
        public int udf_id { get; set; }

		[NotNull, MaxLength(45)]
		public string name { get; set; }

		[NotNull]
		public bool is_req { get; set; }

		[NotNull, MaxLength(45)]
		public string data_type { get; set; }

		[MaxLength(256)]
		public string desc { get; set; }

		/// <summary>
		/// Rows join to Company by the mnemonic text, not by a numeric id.
		/// </summary>
		[NotNull, ForeignKey(typeof(Company))]
		public string company_mnemonic { get; set; }

		[MaxLength(45)]
		public string udf_type { get; set; }

		[MaxLength(512)]
		public string values { get; set; }

		//==========================================================================

		public Udf() { }
	}
}
