/*
 * Entry subclass that adds only a plain, non-bindable Key string.
 */
using Xamarin.Forms;

namespace FSMobileApp.Renderer
{
    public class MaterialEntryBorder : Entry
    {
        public string Key { get; set; }
        public MaterialEntryBorder()
        {
        }
    }
}
