/*
 * Company-level reference definition: a name, an optional value and a mandatory flag. Each row is
 * tied to Company by company_mnemonic and given an auto-increment ref_id.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class Reference
    {
        [PrimaryKey, NotNull, AutoIncrement, Unique]
        public int ref_id { get; set; }

        [MaxLength(45)]
        public string name { get; set; }

        [NotNull]
        public bool mandatory { get; set; }

        [MaxLength(256)]
        public string value { get; set; }

        [NotNull]
        [ForeignKey(typeof(Company))]
        public string company_mnemonic { get; set; }
    }
}
