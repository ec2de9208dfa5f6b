using System.Collections.Generic;
using System.Linq;
using FSMobileApp.ViewModels.Base;

namespace FSMobileApp.Validations
{
    /// <summary>
    /// A value with its rules. Validate() keeps the messages of the failing rules in Errors and
    /// sets IsValid; each property raises PropertyChanged, so views bind to Value, IsValid, Errors.
    /// </summary>
    public class ValidatableObject<T> : ExtendedBindableObject, IValidity
    {
        private List<string> _errors = new List<string>();
        private T _value;
        private bool _isValid = true;

        public List<IValidationRule<T>> Validations { get; } = new List<IValidationRule<T>>();

        public List<string> Errors
        {
            get { return _errors; }
            set
            {
                _errors = value;
                RaisePropertyChanged(() => Errors);
            }
        }

        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                _isValid = value;
                RaisePropertyChanged(() => IsValid);
            }
        }

        public bool Validate()
        {
            Errors = Validations.Where(v => !v.Check(Value)).Select(v => v.ValidationMessage).ToList();
            IsValid = !Errors.Any();
            return IsValid;
        }
    }
}
