/*
 * Holds one ticket attachment as a bindable model: its name, storage location, optional raw bytes,
 * description and flags, plus derived display text. FilePath falls back to StorageLocation
 * whenever no explicit path has been set, and ThumbnailUrl is built from FilePath, so either of
 * those values changes what a bound view shows. Description, FilePath, IsOffline and IsSelected
 * raise change notifications; the other settable properties do not. Selection state and
 * AutomationIndex are left out of JSON.
 */
using FSMobileApp.Services.Logger;
using FSMobileApp.ViewModels.Base;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class FileData : BindableObject
    {
        public FileData()
        {
            // Description starts as an empty string rather than null, so bound text never begins
            // as null.
            Description = string.Empty;
            if (string.IsNullOrEmpty(FilePath) && !string.IsNullOrEmpty(this.StorageLocation))
            {
                FilePath = StorageLocation;
            }
        }

        public string FileName { get; set; }

        public string StorageLocation { get; set; }

        public byte[] FileStream { get; set; }

        /// <summary>
        /// Public backing field for Description; writing it directly skips the change notification
        /// that the property raises.
        /// </summary>
        public string descri;
        public string Description
        {
            get
            {
                return descri;
            }
            set
            {
                descri = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public string ImageCroppedType { get; set; }

        public bool IsDeleted { get; set; }

        private string fileUrl;
        /// <summary>
        /// Returns the explicitly set path when it is non-empty, otherwise StorageLocation. Setting
        /// null or an empty string therefore brings back the StorageLocation value rather than
        /// clearing the path.
        /// </summary>
        public string FilePath
        {
            get
            {
                if (!string.IsNullOrEmpty(fileUrl))
                {
                    return fileUrl;
                }
                else
                {
                    return this.StorageLocation;
                }
            }
            set
            {
                fileUrl = value;
                OnPropertyChanged(nameof(FilePath));
            }
        }

        public string OriginalImageFilePath { get; set; }

        public Guid? WorkTicketID { get; set; }

        public bool IsDefaultImage { get; set; }

        public string CreatedDate { get; set; }

        public object ExternalAttachment { get; set; }

        public Guid? ID { get; set; }

        public bool IsDirty { get; set; }

        public DateTime ModifyDate { get; set; }

        public DateTime DateTime { get; set; }
        public Guid EstimateOptionID { get; set; }


        public bool IsExternalAttachment { get; set; }

        public bool IsImageStored { get; set; }


        /// <summary>
        /// Recomputed from FilePath on every read; it raises no change notification of its own.
        /// </summary>
        public string ThumbnailUrl
        {
            get
            {
                return GetImageThumbnail(FilePath);
            }
        }

        /// <summary>
        /// CreatedDate is stored as text. If it does not parse as a date, including when it is null
        /// or empty, today's date is shown instead. Only the date part is formatted, in the current
        /// culture's short form.
        /// </summary>
        public string CreatedDateString
        {
            get
            {
                DateTime date = DateTime.TryParse(CreatedDate, out DateTime createdDate) ? createdDate : DateTime.Now;
                return date.Date.ToShortDateString();
            }
        }

        public string dateTimeString
        {
            get
            {
                return this.DateTime.Date.ToShortDateString();
            }
        }

        /// <summary>
        /// Public backing field for IsOffline; assigning it directly raises no notification.
        /// </summary>
        public bool _isOffline;
        public bool IsOffline
        {
            get
            {
                return _isOffline;
            }
            set
            {
                _isOffline = value;
                OnPropertyChanged(nameof(IsOffline));
            }
        }

        /// <summary>
        /// Both the public field and the property carry JsonIgnore, so selection state is left out
        /// of serialized JSON.
        /// </summary>
        [JsonIgnore]
        public bool isSelected;

        [JsonIgnore]
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        [JsonIgnore]
        public int AutomationIndex { get; set; }

        /// <summary>
        /// Only absolute http or https URLs get a thumbnail name, with "_thumbnail" inserted before
        /// the extension: a URL ending in /pic.jpg comes back ending in /pic_thumbnail.jpg. Local
        /// paths, relative paths and null are returned unchanged.
        /// </summary>
        private string GetImageThumbnail(string filePath)
        {
            try
            {
                if (Uri.TryCreate(filePath, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    var thumbnail = string.Empty;
                    var fileExtension = System.IO.Path.GetExtension(filePath) ?? string.Empty;
                    // Cuts the extension off at the last dot. If a dot exists but there is no
                    // extension, for example a dot only in the host name, the length is zero and
                    // nothing is removed, so "_thumbnail" is appended to the end. If there is no
                    // dot at all, LastIndexOf gives -1, Remove throws, and control passes to the
                    // catch block.
                    var fileName = filePath.Remove(filePath.LastIndexOf('.'), fileExtension.Length);
                    thumbnail = string.Format("{0}_thumbnail{1}", fileName, fileExtension);
                    return thumbnail;
                }
                else
                {
                    return filePath;
                }
            }
            catch (Exception ex)
            {
                // The failure is written to the console and reported through the ILogger resolved
                // from ViewModelLocator. The caller then gets "notfound.png" for a null or empty
                // path, and the path unchanged otherwise.
                Console.WriteLine("Exception while getting thumbnail -> " + ex.StackTrace);
                ViewModelLocator.Resolve<ILogger>().ACTrackError(ex, new Dictionary<string, string>() { { "Method", "WorkTickerAttachment >> GetImageThumbnail" } });
                return string.IsNullOrEmpty(filePath) ? "notfound.png" : filePath;
            }
        }

    }
}
