/*
 * Row in the FS_OfflineAttachments table that describes one attachment of a work ticket or
 * estimate option, with file paths, flags and optionally the file bytes themselves.
 */
using SQLite;
using System;

namespace EvleLio.Entity.FS
{
    [Table("FS_OfflineAttachments")]
    public class OfflineAttachments
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public Guid WorkTicketID { get; set; }

        public string Description { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsImageStored { get; set; }

        public string OriginalImageFilePath { get; set; }

        public string ImageCroppedType { get; set; }

        public string StorageLocation { get; set; }

        /// <summary>
        /// A byte array maps to a blob column, so the whole file content sits in the row.
        /// </summary>
        public byte[] FileStream { get; set; }

        public bool IsOffline { get; set; }

        public Guid EstimateOptionID { get; set; }

        public bool IsExternalAttachment { get; set; }

        public DateTime DateTime { get; set; }

        public bool IsSelected { get; set; }
    }
}
