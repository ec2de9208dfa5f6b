/*
 * Payment method enum numbered from one, with a Description on each member, plus string constants
 * that match those same display texts.
 */
using System.ComponentModel;

namespace FSMobileApp.ViewModels.Base
{
	public enum PaymentMethod
	{
		[Description("Credit Card")]
		Card = 1,

		[Description("Cash")]
		Cash = 2,

		[Description("Check")]
		Check = 3,

		[Description("Other")]
		Other = 4
	}

	public struct PaymentMethodType
	{
		public const string CreditCard = "Credit Card";
		public const string Cash = "Cash";
		public const string Check = "Check";
		public const string Other = "Other";
	}
}
