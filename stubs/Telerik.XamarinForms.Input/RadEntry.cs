// Stand-in for Telerik UI for Xamarin (Telerik.XamarinForms.Input), written from this app's calls:
// RadEntry, a Xamarin.Forms Entry (Text, CursorPosition, Focused).
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    public class RadEntry : Entry
    {
        public string WatermarkText { get => Placeholder; set => Placeholder = value; }

        public BorderStyle BorderStyle { get; set; }
    }

    /// <summary>The look of an entry's border; nothing is drawn here.</summary>
    public class BorderStyle { }
}
