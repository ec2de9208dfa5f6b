using System.Text.RegularExpressions;

namespace FSMobileApp.Validations
{
    /// <summary>
    /// One address of the form name@domain.tld, without spaces. An empty value passes; a rule of its
    /// own (IsNotNullOrEmptyRule) requires one.
    /// </summary>
    public class IsValidEmailRule<T> : IValidationRule<T>
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$");

        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            string email = value?.ToString()?.Trim();
            return string.IsNullOrEmpty(email) || EmailPattern.IsMatch(email);
        }
    }
}
