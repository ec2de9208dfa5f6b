/*
 * Discount row with an auto-incremented local key plus a Guid ID, amount and editability flags.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace EvleLio.Entity.FS.Base
{
    public class DiscountBase
    {
        /// <summary>
        /// SQLite assigns this key on insert and JsonIgnore keeps it out of JSON, so ID is not the
        /// primary key.
        /// </summary>
        [JsonIgnore, PrimaryKey, AutoIncrement]
        public int EntityID { get; set; }

        public Guid ID { get; set; }

        public string CompanyID { get; set; }

        public string Name { get; set; }

        public decimal Amount { get; set; }

        public bool IsAmountEditable { get; set; }

        public bool IsNameEditable { get; set; }

        public bool IsActive { get; set; }

        public bool IsDeleted { get; set; }

        public Guid? TypeID { get; set; }

    }
}
