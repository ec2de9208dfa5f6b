/*
 * Static helpers and shared constants for the app: status and work-order strings, URI scheme
 * prefixes, a map from typographic punctuation to plain characters, a settable file path, and a
 * few string helpers. GetImageThumbnail turns a web image URL into its thumbnail URL by inserting
 * "_thumbnail" before the extension. GetSizeInMemory scales a byte count into a ByteToSize, and
 * that type's ToString formats it for display. ReplaceSpecialCharacters walks
 * ReplaceableCharactersDict to normalize text. CodeTypeConstant holds code-type names and joins
 * their values into one comma-separated list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace EvleLio.Utils
{
    /// <summary>
    /// common shared app methods and settings
    /// </summary>
    public static class Common
    {
        public const string ACTION_REQUIRED = "actionRequired";
		public const string RESCHEDULED = "rescheduled";
		public const string COMPLETED = "completed";
		public const string READY_FOR_REVIEW = "readyForReview";
		public const string PARTS_NEEDED = "partsNeeded";

		public const string WORK_ORDER_OPEN = "open";
		public const string WORK_ORDER_ASSIGNED = "assigned";

		/// <summary>
		/// Both prefixes already end in "://", so a caller can append a path or host directly
		/// without adding a separator.
		/// </summary>
		public const string FieldServiceSchema = "FieldServiceApp://";
        public const string InventoryManagementSchema = "QuasaLio://";

        public const string IMAppName = "IM";

		/// <summary>
		/// ReplaceSpecialCharacters iterates the keys of this dictionary, so adding an entry here
		/// extends the normalization with no other change; each value is a single char, so one
		/// character is always swapped for one and the text length is kept.
		/// </summary>
		public static readonly Dictionary<char, char> ReplaceableCharactersDict = new Dictionary<char, char>()
		{
			{ '“', '"' },
			{ '”', '"' },
			{ '—', '-' },
			{ '‘', '\'' },
			{ '’', '\'' },
			{ '–', '-' },
			{ '‚', '\'' },
			{ '„', '"' },
			{ '×', 'x' },
			{ 'º', '°' }
		};

        //file storage path
        public static string ExternalFilePath { get; set; }

        /// <summary>
        /// prints message
        /// </summary>
        /// <param name="message"></param>
        public static void PrintMessage(object message)
        {
        }

        /// <summary>
        /// gets image thumbnail
        /// </summary>
        /// <param name="imagePathUrl"></param>
        /// <returns></returns>
        public static string GetImageThumbnail(string imagePathUrl)
        {
            // Null and empty input both come back as an empty string, never null.
            if (string.IsNullOrEmpty(imagePathUrl))
            {
                return string.Empty;
            }
            // Paths that start with "Default" in any letter case are returned unchanged and never
            // get a thumbnail suffix.
            if (imagePathUrl.StartsWith("Default", StringComparison.CurrentCultureIgnoreCase))
            {
                return imagePathUrl;
            }
            Uri url;
            // Only absolute http or https URLs are rewritten; relative paths, file URIs and other
            // strings fall through unchanged.
            if (Uri.TryCreate(imagePathUrl, UriKind.Absolute, out url) && (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps))
            {
                var extension = imagePathUrl.Split('.').ToList().Last();
                imagePathUrl = imagePathUrl.Remove(imagePathUrl.LastIndexOf('.'), extension.Length + 1);
                imagePathUrl = $"{imagePathUrl}_thumbnail.{extension}";
                return imagePathUrl;
            }
            return imagePathUrl;
        }

        /// <summary>
        /// gets size in memory
        /// </summary>
        /// <param name="bytesize"></param>
        /// <returns></returns>
        public static ByteToSize GetSizeInMemory(long bytesize)
        {
            // TB is the largest unit, so sizes above it stay in TB with a large number instead of
            // running past the end of the array.
            string[] unit = { "B", "KB", "MB", "GB", "TB" };
            double size = Convert.ToDouble(bytesize);
            int index = 0;
            // Each pass divides by 1024 and moves up one unit; for example, 1536 gives 1.5 with
            // index 1 ("KB"), and 1023 stays 1023 "B". A negative or zero count never enters the
            // loop and stays in bytes.
            while (size >= 1024 && index < unit.Length - 1)
            {
                index++;
                size /= 1024;
            }
            return new ByteToSize() { Size = size, Type = unit[index] };
        }

        /// <summary>
        /// Replaces the special special CharactersUsed by the word file while writing and microsoft special character
        /// to the normal character as stored in the database 
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        public static string ReplaceSpecialCharacters(string inputString)
        {
            // Each key is replaced across the whole string in turn, so the result no longer holds
            // any character that is a key of the dictionary.
            string formattedString = inputString;
            foreach (var key in ReplaceableCharactersDict.Keys.ToArray())
            {
				// None of the keys is a regex metacharacter, so each pattern matches its one
				// character literally; IgnoreCase has no effect on these punctuation characters.
				Regex regex = new Regex(key.ToString(), RegexOptions.IgnoreCase);
                formattedString = regex.Replace(formattedString, ReplaceableCharactersDict[key].ToString());
            }
            return formattedString;
        }
    }

    /// <summary>
    /// byte to size method
    /// </summary>
    public class ByteToSize
    {
        /// <summary>
        /// gets and sets size value
        /// </summary>
        public double Size { get; set; }

        /// <summary>
        /// gets and sets type value
        /// </summary>
        public string Type { get; set; }


        /// <summary>
        /// overrides tostrign method with data values
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // "0.##" prints at most two decimals and drops trailing zeros, using the current
            // culture's decimal separator; for example, Size 1.5 and Type "KB" give "1.5 KB", and
            // 1.2345 gives "1.23".
            return string.Format(CultureInfo.CurrentCulture, "{0:0.##} {1}", Size, Type);
        }
    }

    /// <summary>
    /// new common code constant
    /// </summary>
    public class CodeTypeConstant
    {
        /// <summary>
        /// The fields are static and assignable rather than const, so ToString reports whatever
        /// values they hold when it is called.
        /// </summary>
        public static string PaymentType = "PaymentType";
        public static string DeviceStatusType = "DeviceStatusType";
        public static string ContactPhoneType = "ContactPhoneType";
        public static string InventoryType = "InventoryType";
        public static string TransactionState = "TransactionState";
        public static string OperationType = "OperationType";
        public static string DiscountType = "DiscountType";
        public static string LocationType = "LocationType";
        public static string WorkTicketStatus = "WorkTicketStatus";
        public static string WorkTicketSubStatus = "WorkTicketSubStatus";
        public static string WarrantyType = "WarrantyType";
        public static string WorkTicketItemWorkStatus = "WorkTicketItemWorkStatus";
        public static string WorkTicketItemStatus = "WorkTicketItemStatus";
        /// <summary>
        /// The value differs from the field name, so the joined list from ToString contains
        /// "UOMOthersCode", not "UOMCode".
        /// </summary>
        public static string UOMCode = "UOMOthersCode";
        public static string DurationType = "DurationType";
        public static string InstalledBy = "InstalledBy";
        public static string VisitIntervalType = "VisitIntervalType";
        public static string TimeIntervalType = "TimeIntervalType";
        public static string EstimateStatus = "EstimateStatus";

        /// <summary>
        /// overrides tostrign method with data values
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // ToString is an instance method but reads only static fields, so every instance
            // returns the same string; its order puts InstalledBy ahead of DurationType, unlike
            // the field order.
            return PaymentType + "," + DeviceStatusType + "," + ContactPhoneType + "," + InventoryType + ","
                    + TransactionState + "," + OperationType + "," + DiscountType + "," + LocationType + "," + WorkTicketStatus + ","
                    + WorkTicketSubStatus + "," + WarrantyType + "," + WorkTicketItemWorkStatus + "," + WorkTicketItemStatus + "," + UOMCode + ","
                    + InstalledBy + "," + DurationType + "," + VisitIntervalType + "," + TimeIntervalType + "," + EstimateStatus;
        }
    }
}
