/*
 * Named price category scoped by an optional company. Its PricebookItemPrices list gathers the
 * prices whose PriceBucketID points here.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace EvleLio.Entity.FS
{
    public class PriceBucket
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public Guid? CompanyID { get; set; }

        public string Name { get; set; }

        public bool IsNameEditable { get; set; }

        public bool IsMandatory { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsDirty { get; set; }

        [OneToMany]
        public List<PricebookItemPrice> PricebookItemPrices { get; set; }
    }
}
