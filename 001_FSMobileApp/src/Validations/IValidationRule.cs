/*
 * Generic validation rule that checks a value and carries a settable failure message.
 */
namespace FSMobileApp.Validations
{
	public interface IValidationRule<T>
	{
		string ValidationMessage { get; set; }

		bool Check(T value);
	}
}
