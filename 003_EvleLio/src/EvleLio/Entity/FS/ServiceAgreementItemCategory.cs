/*
 * Link row that pairs a ServiceAgreementItem with a ProductCategory under an auto-assigned integer
 * key, with IsSelected stored for each pair.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    public class ServiceAgreementItemCategory
    {
        [PrimaryKey, AutoIncrement]
        public int EntityID { get; set; }

        [ForeignKey(typeof(ServiceAgreementItem))]
        public Guid ServiceAgreementItemID { get; set; }

        [ForeignKey(typeof(ProductCategory))]
        public Guid CategoryID { get; set; }

        public bool IsSelected { get; set; }
    }
}
