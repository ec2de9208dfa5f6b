/*
 * Editor whose KeyboardModeChanged broadcasts true on the MessagingCenter message
 * KeyboardModeChange, with the editor as sender.
 */
using Xamarin.Forms;

namespace FSMobileApp.Renderer
{
    public class BorderlessEditor : Editor
    {
        public BorderlessEditor()
        {

        }

        public void KeyboardModeChanged()
        {
            MessagingCenter.Send<BorderlessEditor, bool>(this, "KeyboardModeChange", true);
        }
    }
}
