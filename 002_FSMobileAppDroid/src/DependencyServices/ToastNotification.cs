/*
 * Shows toasts from the application context, so no activity reference is needed: long ones are
 * tinted gray, and short ones are tinted blue with white message text.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using FSMobileApp.Droid.DependencyServices;
using FSMobileApp.Helpers;
using Xamarin.Forms;

[assembly: Dependency(typeof(ToastNotification))]
namespace FSMobileApp.Droid.DependencyServices
{
    public class ToastNotification : IToastNotification
    {
        public void ShowLongAlert(string Message)
        {
            Toast toast = Toast.MakeText(Android.App.Application.Context, Message, ToastLength.Long);
            // View can be null, in which case the null-conditional skips the tint and the toast
            // shows in the default style.
            toast.View?.Background.SetColorFilter(Android.Graphics.Color.Gray, PorterDuff.Mode.SrcIn);
            toast.Show();

        }

        public void ShowShortAlert(string Message)
        {
            Toast toast = Toast.MakeText(Android.App.Application.Context, Message, ToastLength.Short);
            if (toast.View != null)
            {
                toast.View.Background.SetColorFilter(Android.Graphics.Color.ParseColor("#1b75bb"), PorterDuff.Mode.SrcIn);
                // The message TextView is found by the framework's Message id so its text can be
                // recolored.
                TextView v = (TextView)toast.View.FindViewById(Android.Resource.Id.Message);
                v.SetTextColor(Android.Graphics.Color.White);
            }
            toast.Show();
        }
    }
}
