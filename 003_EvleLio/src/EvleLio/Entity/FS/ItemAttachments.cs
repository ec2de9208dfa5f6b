/*
 * Maps a file attached to an item to FS_ItemAttachments, keyed by a nullable Guid that is marked
 * NotNull. ItemID is a plain column with no foreign-key attribute. Deletion is kept as IsDeleted
 * plus an optional DeleteDate.
 */
using System;
using SQLite;


namespace EvleLio.Entity.FS
{
    [Table("FS_ItemAttachments")]
    public class ItemAttachments
    {
        [PrimaryKey, NotNull]
        public  Guid? ID { get; set; }
        public  Guid? ItemID { get; set; }
        public  String Name { get; set; }
        public  String Description { get; set; }
        /// <summary>
        /// Attachment file path
        /// </summary>
        public  string AttachmentPath { get; set; }

        public  String AttachmentType { get; set; }

        public  Guid? AttachmentTypeID { get; set; }

        public  bool IsImageStored { get; set; }

        public  string OriginalImageFilePath { get; set; }

        public  DateTime? DeleteDate { get; set; }

        public  bool IsDeleted { get; set; }
    }
}
