/*
 * Platform hook that checks camera permissions. It returns nothing, so the implementation handles
 * the outcome.
 */
namespace FSMobileApp.Helpers
{
    public interface ICheckPermission
    {
        void CheckCameraPermissions();
    }
}
