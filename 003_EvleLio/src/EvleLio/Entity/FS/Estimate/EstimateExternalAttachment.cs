/*
 * Maps a plain table of external attachment references with no relationships of its own;
 * EstimateAttachment points at it through ExternalAttachmentID.
 */
using SQLite;
using System;

namespace EvleLio.Entity.FS.Estimate
{
    [Table("EstimateExternalAttachment")]
    public class EstimateExternalAttachment
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public string ExternalURL { get; set; }

        public string AttachmentPath { get; set; }

        public string FileName { get; set; }
    }
}
