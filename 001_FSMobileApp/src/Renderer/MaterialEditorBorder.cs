/*
 * Editor subclass with no added members, usable as its own type.
 */
using Xamarin.Forms;

namespace FSMobileApp.Renderer
{
    public class MaterialEditorBorder : Editor
    {
        public MaterialEditorBorder()
        {
        }
    }
}
