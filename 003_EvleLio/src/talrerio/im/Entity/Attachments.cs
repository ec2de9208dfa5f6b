/*
 * JSON shapes for item attachments. Attachments holds a public list field named Attachment, and
 * each Attachment exposes five string properties over private backing fields. Newtonsoft reads the
 * public members only, so a JSON key must match the property name, for example AttachmentPath and
 * not _Path.
 */
using System.ComponentModel;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace talrerio.im.Entity
{
    public class Attachments
    {
        public List<Attachment> Attachment;
    }


    public class Attachment
    {
        private string _Name;
        public string Name { get => _Name; set => _Name = value; }

        private string _Description;
        public string Description { get => _Description; set => _Description = value; }

        private string _Path;
        public string AttachmentPath { get => _Path; set => _Path = value; }

        private string _ItemNumber;
        public string ItemNumber { get => _ItemNumber; set => _ItemNumber = value; }

        private string _AttachmentType;
        public string AttachmentType { get => _AttachmentType; set => _AttachmentType = value; }
    }
}
