using System;

namespace FSMobileApp.Extension
{
    public static class TruncateExtension
    {
        /// <summary>
        /// Cuts the value to the given number of decimal places without rounding, toward zero:
        /// 12.3456 gives 12.34 and -12.3456 gives -12.34. The cut is done in decimal so that a
        /// value such as 0.29 stays 0.29. The value must be a finite number.
        /// </summary>
        public static double TruncateDouble(this double value, int precision)
        {
            decimal factor = (decimal)Math.Pow(10, precision);
            return (double)(Math.Truncate((decimal)value * factor) / factor);
        }
    }
}
