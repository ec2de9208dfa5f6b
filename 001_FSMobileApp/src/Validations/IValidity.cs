/*
 * Contract for any object that exposes a settable valid-or-not flag.
 */
namespace FSMobileApp.Validations
{
	public interface IValidity
	{
		bool IsValid { get; set; }
	}
}
