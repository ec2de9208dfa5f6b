/*
 * Hides or shows the Android soft keyboard for the Xamarin.Forms IKeyboardHelper service, which is
 * registered through the Dependency attribute. Both methods get the InputMethodManager from
 * Forms.Context and act only when that context is an Activity; otherwise they do nothing.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using FSMobileApp.Droid.DependencyServices;
using FSMobileApp.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(KeyboardHelper))]
namespace FSMobileApp.Droid.DependencyServices
{
    public class KeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            var context = Xamarin.Forms.Forms.Context;
            var inputMethodManager = context.GetSystemService(Context.InputMethodService) as InputMethodManager;

            if (inputMethodManager != null && context is Activity)
            {
                var activity = context as Activity;
                // CurrentFocus may be null, and in that case a null token is passed.
                var token = activity.CurrentFocus?.WindowToken;
                inputMethodManager.HideSoftInputFromWindow(token, HideSoftInputFlags.None);
                // Clears focus from the whole window so that no view stays focused after the
                // keyboard is hidden.
                activity.Window.DecorView.ClearFocus();
            }
        }

        public void ShowKeyboard(Entry entry)
        {
            var context = Xamarin.Forms.Forms.Context;
            var inputMethodManager = context.GetSystemService(Context.InputMethodService) as InputMethodManager;
            if (inputMethodManager != null && context is Activity)
            {
                var activity = context as Activity;
                var renderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(entry);
                // Prefers the native EditText of an EntryRenderer and falls back to the renderer's
                // own view for other renderers; nothing happens if the entry has no renderer yet.
                var view = (renderer as EntryRenderer)?.Control ?? renderer?.View;
                if (view != null)
                {
                    view.RequestFocus();
                    // Focus is requested first so the keyboard has a target, and Forced asks for
                    // the keyboard even where the system would not show it on its own.
                    inputMethodManager.ShowSoftInput(view, ShowFlags.Forced);
                }
            }
        }
    }
}
