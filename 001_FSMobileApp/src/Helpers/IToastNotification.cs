/*
 * Platform hook that shows a message as either a long or a short toast.
 */
namespace FSMobileApp.Helpers
{
    public interface IToastNotification
    {
        void ShowLongAlert(string Message);
        void ShowShortAlert(string Message);
    }
}
