/*
 * File attached to a service agreement. Its table key is UniqueServiceAttachmentID, so the
 * attachment ID can repeat across the agreements named by ServiceAgreementItemId.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    public class ServiceAgreementAttachment
    {
        [PrimaryKey, NotNull, AutoIncrement]
        public Guid UniqueServiceAttachmentID { get; set; }

        [NotNull]
        public Guid ID { get; set; }

        /// <summary>
        /// Both this and ID are required columns.
        /// </summary>
        [ForeignKey(typeof(ServiceAgreement)), NotNull]
        public Guid ServiceAgreementItemId { get; set; }

        public string Description { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public string OriginalImageFilePath { get; set; }

        public bool IsDefaultImage { get; set; }

        public bool IsImageStored { get; set; }
    }
}
