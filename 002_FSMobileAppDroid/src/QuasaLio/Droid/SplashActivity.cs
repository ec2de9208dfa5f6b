/*
 * Launcher activity shown with the splash theme, also opened by VIEW links using the
 * FieldServiceApp scheme. On resume it starts MainActivity and finishes, and NoHistory keeps it
 * off the back stack.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Acr.UserDialogs;
using Android.Util;
using Android.Support.V7.App;

namespace QuasaLio.Droid
{
    [Activity(Label = "MP FieldPlus", Theme = "@style/MainTheme.Splash", MainLauncher = true, NoHistory = true)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
           Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
           DataScheme = "FieldServiceApp")]

    public class SplashActivity : AppCompatActivity
    {
        static readonly string TAG = "X:" + typeof(SplashActivity).Name;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Log.Debug(TAG, "SplashActivity.OnCreate");
        }
        //This will ensure we move on to main activity as soon as the app loads
        protected override void OnResume()
        {
            base.OnResume();
            Intent intent = new Intent(this, typeof(FSMobileApp.Droid.MainActivity));
            // ClearTop together with SingleTop reuses a running MainActivity and delivers the
            // intent to it instead of stacking a new copy.
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.AddFlags(ActivityFlags.SingleTop);
            UserDialogs.Init(this);
            StartActivity(intent);
            Finish();
        }
    }
}
