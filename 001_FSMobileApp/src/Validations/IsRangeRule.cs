using System;
using System.Globalization;

namespace FSMobileApp.Validations
{
    /// <summary>
    /// The equipment's approximate year: a whole number from 1900 to the current UTC year.
    /// </summary>
    public class IsRangeRule<T> : IValidationRule<T>
    {
        private const int MinimumYear = 1900;

        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            return value != null
                && int.TryParse(value.ToString().Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out int year)
                && year >= MinimumYear && year <= DateTime.UtcNow.Year;
        }
    }
}
