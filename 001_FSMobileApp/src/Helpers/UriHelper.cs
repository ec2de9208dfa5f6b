using System;
using System.Linq;

namespace FSMobileApp.Helpers
{
    public static class UriHelper
    {
        /// <summary>
        /// Joins the parts with one "/" between each two, whatever slashes they carry:
        /// ("http://h/api/", "/companies/1", "taxCodes/20") gives "http://h/api/companies/1/taxCodes/20".
        /// An empty part adds nothing in the middle and a trailing "/" at the end.
        /// </summary>
        public static string CombineUri(params string[] uriParts)
        {
            if (uriParts == null || uriParts.Length == 0)
                return string.Empty;

            char[] trims = { '\\', '/' };
            string uri = (uriParts[0] ?? string.Empty).TrimEnd(trims);
            for (int i = 1; i < uriParts.Length; i++)
            {
                uri = $"{uri.TrimEnd(trims)}/{(uriParts[i] ?? string.Empty).TrimStart(trims)}";
            }
            return uri;
        }

        /// <summary>
        /// The object's public properties that have a value, as "Name=value" pairs joined by "&amp;",
        /// each value URL-encoded.
        /// </summary>
        public static string GetQueryString(object obj)
        {
            if (obj == null)
                return string.Empty;

            var pairs = obj.GetType().GetProperties()
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => new { p.Name, Value = p.GetValue(obj, null) })
                .Where(p => p.Value != null)
                .Select(p => p.Name + "=" + Uri.EscapeDataString(Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture)));
            return string.Join("&", pairs);
        }
    }
}
