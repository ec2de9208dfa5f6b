/*
 * Cuts a numeric Entry's text back, one character at a time from the end, until it is accepted or
 * empty. Each public method sets the limits: a maximum absolute value, how many decimal places are
 * allowed, and whether a leading minus is allowed; then Validate does the trimming and IsAccepted
 * judges each candidate.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace FSMobileApp.Extension
{
    /// <summary>
    /// Keeps a numeric entry's text within its bounds while it is typed: characters are taken off
    /// the end until the text is a number the field accepts (or empty).
    /// </summary>
    public static class EntryValidationExtension
    {
        public static void ToValidateMaxLength(this Entry entry, decimal maxValue, int maxDecimalPoints)
        {
            Validate(entry, maxValue, maxDecimalPoints, allowNegative: true);
        }

        public static void ToNotAllowedNegative(this Entry entry, decimal maxValue)
        {
            // Minus signs are stripped first; int.MaxValue lets any number of decimal places
            // through.
            entry.Text = entry.Text?.Replace("-", string.Empty);
            Validate(entry, maxValue, int.MaxValue, allowNegative: false);
        }

        public static void ToValidateQtyMaxLength(this Entry entry, decimal maxValue, int maxDecimalPoints)
        {
            Validate(entry, maxValue, maxDecimalPoints, allowNegative: false);
        }

        public static void ToValidateQtyMaxLengthWithoutDecimal(this Entry entry, decimal maxValue)
        {
            Validate(entry, maxValue, 0, allowNegative: false);
        }

        public static void ToValidateTimeHourDuration(this Entry entry)
        {
            Validate(entry, 99, 0, allowNegative: false);
        }

        public static void ToValidateTimeMinuteDuration(this Entry entry)
        {
            Validate(entry, 59, 0, allowNegative: false);
        }

        private static void Validate(Entry entry, decimal maxValue, int maxDecimalPoints, bool allowNegative)
        {
            var text = entry.Text ?? string.Empty;
            var valid = text;
            // With max 59 and no decimals, "605" becomes "60", which is over 59, then "6".
            while (valid.Length > 0 && !IsAccepted(valid, maxValue, maxDecimalPoints, allowNegative))
                valid = valid.Substring(0, valid.Length - 1);
            if (valid != text)
                entry.Text = valid;
        }

        private static bool IsAccepted(string text, decimal maxValue, int maxDecimalPoints, bool allowNegative)
        {
            var match = Regex.Match(text, allowNegative ? @"^-?\d*(\.(\d*))?$" : @"^\d*(\.(\d*))?$");
            // Group 1 is the dot with its fraction and group 2 the digits after it, so with no
            // decimals allowed even "5." is cut to "5".
            if (!match.Success || (match.Groups[1].Success && maxDecimalPoints == 0) || match.Groups[2].Length > maxDecimalPoints)
                return false;
            // Text that does not parse, such as "-" or ".", is kept so typing can go on; the
            // trailing dot is trimmed so "5." parses as 5.
            return !decimal.TryParse(text.TrimEnd('.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var value) || System.Math.Abs(value) <= maxValue;
        }
    }
}
