/*
 * Maps a file record tied to an estimate option and to an EstimateExternalAttachment row through
 * two non-nullable foreign keys; FileStream is a byte array that SQLite-net stores as a blob
 * column.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace EvleLio.Entity.FS.Estimate
{
    [Table("EstimateAttachment")]
    public class EstimateAttachment
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        [ForeignKey(typeof(EstimateOption))]
        public Guid EstimateOptionID { get; set; }

        [ForeignKey(typeof(EstimateExternalAttachment))]
        public Guid ExternalAttachmentID { get; set; }

        public string FilePath { get; set; }

        public string Description { get; set; }

        public string FileName { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime DateTime { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsSelected { get; set; }

        public bool IsPriceBook { get; set; }

        public bool IsOffline { get; set; }

        public byte[] FileStream { get; set; }

        public bool IsDocument { get; set; }

        public string OriginalImageFilePath { get; set; }

        public bool IsExternalAttachment { get; set; }

        /// <summary>
        /// EstimateItemID and PricebookAttachmentId carry no ForeignKey attribute, so no
        /// relationship is built from them; they are plain Guid columns.
        /// </summary>
        public Guid EstimateItemID { get; set; }

        public Guid PricebookAttachmentId { get; set; }

        public bool IsImageStored { get; set; }
    }
}
