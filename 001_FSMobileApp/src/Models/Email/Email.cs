/*
 * Email message model. EmailContent holds sender, recipient, subject, body and a list of
 * Attachment items; the list is created empty so callers can add to it without a null check.
 * Attachment keeps only Name and Content for JSON, since its other members are marked JsonIgnore.
 * ImagePath chooses a display icon by file extension.
 */
using System.Collections.Generic;
using FSMobileApp.Extension;
using Newtonsoft.Json;

namespace FSMobileApp.Models.Email
{
    public class EmailContent
    {
        public EmailContent()
        {
            Attachments = new List<Attachment>();
        }

        public string From { get; set; }

        public string To { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }


        public IList<Attachment> Attachments { get; set; }
    }

    public class Attachment
    {
        public string Name { get; set; }
        public byte[] Content { get; set; }

        [JsonIgnore]
        public bool CanDelete { get; set; }

        [JsonIgnore]
        public string FilePath { get; set; }

        /// <summary>
        /// Picks a bundled icon file by the extension that FindExtension returns for Name. Matching
        /// is exact, so ".docx" gives "doc.png", but ".PDF" falls to the default and returns
        /// FilePath, which may be null.
        /// </summary>
        [JsonIgnore]
        public string ImagePath
        {
            get
            {
                string filePath = string.Empty;
                switch (Name.FindExtension())
                {
                    case ".pdf":
                        filePath = "pdf.png";
                        break;
                    case ".doc":
                    case ".docx":
                        filePath = "doc.png";
                        break;
                    case ".xml":
                        filePath = "xml.png";
                        break;
                    case ".xls":
                    case ".xlsx":
                        filePath = "xls.png";
                        break;
                    case ".txt":
                        filePath = "txt.png";
                        break;
                    default:
                        filePath = FilePath;
                        break;
                }
                return filePath;
            }
        }

        [JsonIgnore]
        public int AutomationIndex { get; set; }
    }
}
