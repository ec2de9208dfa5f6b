/*
 * Describes one node in a category hierarchy through its ParentID and Level, plus an IsSelected
 * flag.
 */
using System;

namespace EvleLio.Models
{
    public class ServiceAgreementCategory
    {
        public Guid ID { get; set; }
        public Nullable<Guid> ParentID { get; set; }
        public int Level { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
    }
}
