/*
 * Measures how wrapped text would lay out on Android for the ITextMeter service. Each call builds
 * a throwaway TextView, sets its typeface, text and a pixel font size, and measures it against a
 * maximum width with unbounded height. MeasureLineCount returns the resulting line count and
 * MeasureTextSize returns the measured height in pixels. Both use GetTypeface, which caches the
 * last named typeface.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using FSMobileApp.Droid.DependencyServices;
using FSMobileApp.Helpers;
using Xamarin.Forms;

[assembly: Dependency(typeof(TextMeterImplementation))]
namespace FSMobileApp.Droid.DependencyServices
{
    public class TextMeterImplementation : ITextMeter
    {
        Typeface textTypeface;
        string textTypefaceName;

        public int MeasureLineCount(string text, double width, double fontSize, string fontName = null)
        {
            var textView = new TextView(Android.App.Application.Context)
            {
                Typeface = GetTypeface(fontName)
            };
            textView.SetText(text, TextView.BufferType.Normal);
            // The size is in raw pixels rather than scaled units, so callers must pass fontSize in
            // pixels.
            textView.SetTextSize(Android.Util.ComplexUnitType.Px, (float)fontSize);
            // The width is truncated to an int (300.9 becomes 300) and used as an upper bound, so
            // the text wraps at that width. The zero, Unspecified height lets the view grow to fit
            // every line.
            int widthMeasureSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec((int)width, MeasureSpecMode.AtMost);
            int heightMeasureSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            textView.Measure(widthMeasureSpec, heightMeasureSpec);

            return textView.LineCount;
        }

        public double MeasureTextSize(string text, double width, double fontSize, string fontName = null)
        {
            var textView = new TextView(Android.App.Application.Context);
            textView.Typeface = GetTypeface(fontName);
            textView.SetText(text, TextView.BufferType.Normal);
            textView.SetTextSize(Android.Util.ComplexUnitType.Px, (float)fontSize);
            int widthMeasureSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec((int)width, MeasureSpecMode.AtMost);
            int heightMeasureSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            textView.Measure(widthMeasureSpec, heightMeasureSpec);

            // MeasuredHeight is the full view height, so it includes any padding the TextView has.
            return textView.MeasuredHeight;
        }
        /// <summary>
        /// Method to get typeface for the measurecell
        /// </summary>
        /// <returns>The typeface.</returns>
        /// <param name="fontName">Font name.</param>
        Typeface GetTypeface(string fontName)
        {
            // A null name returns the system default typeface and leaves the cache untouched.
            if (fontName == null)
                return Typeface.Default;

            // The typeface for the last non-null fontName is cached. A call with a different
            // name creates and caches a typeface for that name.
            if (textTypeface == null || textTypefaceName != fontName)
            {
                textTypeface = Typeface.Create(fontName, TypefaceStyle.Normal);
                textTypefaceName = fontName;
            }

            return textTypeface;
        }
    }
}
