/*
 * SQLite row for a company user; CompanyID is declared a foreign key to Company for
 * SQLiteNetExtensions, while department, salutation and job function are plain optional Guids.
 */
using System;
using EvleLio.Entity.FS;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.Common
{
    public class Users
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        [NotNull]
        [ForeignKey(typeof(FS.Company))]
        public Guid CompanyID { get; set; }

        public Guid? DepartmentID { get; set; }

        public Guid? SalutationID { get; set; }

        public String FirstName { get; set; }

        public String MiddleName { get; set; }

        public String LastName { get; set; }

        /// <summary>
        /// Not stored as a column; it joins first and last name only, so "Ann" and "Lee" give "Ann
        /// Lee" and a null last name gives "Ann ".
        /// </summary>
        [IgnoreAttribute]
        public string FullName { get { return FirstName + " " + LastName; } }

        public String Phone { get; set; }

        public String Email { get; set; }

        public Guid? JobFunctionID { get; set; }

        public String UserName { get; set; }

        public bool IsDeleted { get; set; }
    }
}
