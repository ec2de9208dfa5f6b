/*
 * Thin wrapper over Acr.UserDialogs for alerts, OK/cancel confirmations and toasts; each call goes
 * to the shared UserDialogs.Instance.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace FSMobileApp.Services.Dialog
{
    public class DialogService : IDialogService
    {
        public async Task ShowAlertAsync(string message, string title, string buttonLabel)
            => await UserDialogs.Instance.AlertAsync(message, title, buttonLabel);
        public async Task<bool> ShowOptionsAlertAsync(string message, string title, string okButtonLabel, string cancelButtonLabel) 
        {
            // Resolves to true when the OK button is chosen and false on cancel.
            return await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
            {
                Title = title,
                Message = message,
                OkText = okButtonLabel,
                CancelText = cancelButtonLabel,
            });
        }
        /// <summary>
        /// ms is the display time in milliseconds; showOnTop picks the top edge, otherwise the
        /// bottom.
        /// </summary>
        public void ShowToast(string message, int ms, bool showOnTop = false
            )
        {
            // Three-argument FromArgb gives a fully opaque color, shown behind white text.
            var color = System.Drawing.Color.FromArgb(27, 117, 187);

            UserDialogs.Instance.Toast(new ToastConfig(message)
                .SetDuration(ms)
                .SetBackgroundColor(color)
                .SetMessageTextColor(System.Drawing.Color.White)
                
                .SetPosition(showOnTop ? ToastPosition.Top : ToastPosition.Bottom));
        }
    }
}
