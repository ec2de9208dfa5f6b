/*
 * Local list of users tied to companies by mnemonic, keyed by a user_name of at most 45
 * characters.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class UserList
	{
        //==========================================================================
        [PrimaryKey, NotNull, MaxLength(45), Unique]
        public string user_name { get; set; }

        [MaxLength(256)]
        public string first_name { get; set; }

        [MaxLength(256)]
        public string last_name { get; set; }

        /// <summary>
        /// company_mnemonic must be set, since the column is NotNull.
        /// </summary>
        [NotNull, ForeignKey(typeof(Company))]
        public string company_mnemonic { get; set; }
		//==========================================================================

		public UserList() { }
	}
}
