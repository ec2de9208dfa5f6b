/*
 * Closes the app by finishing the current Forms activity along with the activities below it that
 * share its affinity.
 */
using FSMobileApp.Droid.DependencyServices;
using FSMobileApp.Helpers;
using Xamarin.Forms;

[assembly: Dependency(typeof(CloseApplication))]
namespace FSMobileApp.Droid.DependencyServices
{
    public class CloseApplication : ICloseApplication
    {
        public void Exit()
        {
            var activity = (Android.App.Activity)Forms.Context;
            activity.FinishAffinity();
        }
    }
}
