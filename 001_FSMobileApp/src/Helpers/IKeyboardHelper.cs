/*
 * Platform hook that hides the soft keyboard or shows it for a given Entry.
 */
using Xamarin.Forms;

namespace FSMobileApp.Helpers
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
        void ShowKeyboard(Entry entry);
    }
}
