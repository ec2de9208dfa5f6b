using Android.Content;
using Android.Content.Res;
using FSMobileApp.Droid.DependencyServices;
using FSMobileApp.Helpers;
using Xamarin.Forms;

[assembly: Dependency(typeof(CheckCameraPermission))]
namespace FSMobileApp.Droid.DependencyServices
{
    public class CheckCameraPermission : ICheckPermission
    {
        public void CheckCameraPermissions()
        {
            // Since permission is not handled in code, user has to enable permission for the application
            // This method will redirect use to setting screen to do that.
            Intent intent = new Intent(Android.Provider.Settings.ActionSettings);
            // Opens the general settings screen so the user can grant camera access by hand, since
            // permission is not requested here.
            Forms.Context.StartActivity(intent);
        }
    }
}
