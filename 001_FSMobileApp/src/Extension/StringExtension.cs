using System.IO;

namespace FSMobileApp.Extension
{
    public static class StringExtension
    {
        /// <summary>
        /// The file name's extension with its leading dot, in the case it is written in, such as
        /// ".pdf" or ".JPG". A name without an extension gives an empty string, and null gives
        /// null.
        /// </summary>
        public static string FindExtension(this string fileName)
        {
            return Path.GetExtension(fileName);
        }

        /// <summary>
        /// The text with its first letter in upper case, such as "open" to "Open".
        /// </summary>
        public static string FirstCharToUpper(this string text)
        {
            return string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// The text cut to at most maxLength characters.
        /// </summary>
        public static string TruncateLongText(this string text, int maxLength)
        {
            return text != null && text.Length > maxLength ? text.Substring(0, maxLength) : text;
        }
    }
}
