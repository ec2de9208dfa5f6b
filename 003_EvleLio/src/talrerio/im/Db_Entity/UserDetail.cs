/*
 * Local record for a user, keyed by user_name, with name, email and password columns. Its
 * notifications, permissions and companies are one-to-many children with every cascade operation
 * enabled.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class UserDetail
	{
        //==========================================================================
		[PrimaryKey, NotNull, Unique, MaxLength(256)]
        public string user_name { get; set; }

		[MaxLength(256)]
		public string first_name { get; set; }

		[MaxLength(256)]
		public string last_name { get; set; }

		/// <summary>
		/// NotNull makes SQLite reject an insert or update whose password is null.
		/// </summary>
		[NotNull, MaxLength(256)]
		public string password { get; set; }

		[MaxLength(256)]
		public string email { get; set; }

		[OneToMany(CascadeOperations = CascadeOperation.All)]
		public List<Notification> Notifications { get; set; }

		[OneToMany(CascadeOperations = CascadeOperation.All)]
		public List<Permission> Permissions { get; set; }

		[OneToMany(CascadeOperations = CascadeOperation.All)]
		public List<Company> Companies { get; set; }

		//==========================================================================

		public UserDetail() 
		{
			
		}
	}
}
