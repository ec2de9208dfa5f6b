/*
 * Platform text measurement: measures size or line count for text at a given width and font size.
 * The font name is optional.
 */
namespace FSMobileApp.Helpers
{
    public interface ITextMeter
    {
        double MeasureTextSize(string text, double width, double fontSize, string fontName=null);
        int MeasureLineCount(string text, double width, double fontSize, string fontName = null);
    }
}
