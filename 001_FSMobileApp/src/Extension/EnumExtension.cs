using System;
using System.ComponentModel;
using System.Reflection;

namespace FSMobileApp.Extension
{
    public static class EnumExtension
    {
        /// <summary>
        /// The text of the value's [Description] attribute, such as "Credit Card" for
        /// PaymentMethod.Card. A value without one gives its name.
        /// </summary>
        public static string ToEnumDescriptionString(this Enum value)
        {
            var description = value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>();
            return description?.Description ?? value.ToString();
        }
    }
}
