/*
 * Image or file attached to a service agreement item, keyed by its own ID and linked through
 * ServiceAgreementItemId, with default-image, stored-image and deletion flags.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    public class ServiceAgreementItemAttachment
    {
        [PrimaryKey, NotNull]
        public Guid? ID { get; set; }


        [ForeignKey(typeof(ServiceAgreement))]
        public Guid? ServiceAgreementItemId { get; set; }

        public string Description { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public string OriginalImageFilePath { get; set; }

        public bool IsDefaultImage { get; set; }

        public bool IsImageStored { get; set; }

        public bool isDeleted { get; set; }
    }
}
