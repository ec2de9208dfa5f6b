/*
 * Shows alerts, two-button confirmations whose bool reports the choice, and toasts. A toast takes
 * ms and an optional showOnTop flag, which is false by default.
 */
using System.Threading.Tasks;

namespace FSMobileApp.Services.Dialog
    {
    public interface IDialogService
    {
        Task ShowAlertAsync(string message, string title, string buttonLabel);
        Task<bool> ShowOptionsAlertAsync(string message, string title, string okButtonLabel, string cancelButtonLabel);
        void ShowToast(string message, int ms, bool showOnTop = false);
    }
}
