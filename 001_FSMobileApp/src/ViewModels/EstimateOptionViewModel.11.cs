using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using FSMobileApp.Views;
using FSMobileApp.Helpers;
using FSMobileApp.ViewModels.Base;
using SignaturePad.Forms;

namespace FSMobileApp.ViewModels
{
    public partial class EstimateOptionViewModel : ViewModelBase
    {
        #region Methods             
        public async void OnDiscountEvent()
        {
            // Drops repeat taps while the picker opens: set before the first await, cleared only
            // after navigation or the alert ends.
            if (discountTaps == 0)
            {
                discountTaps += 1;

                if (IsEditable)
                {
                    LoggerService.ACTrackEvent("EstimateOption_View", "Open Discount Selector");
                    // The picker reads the tuple by position; a missing price becomes 0.
                    var disCountSelectorParameter = Tuple.Create(SelectedEstimateOption?.Discount, WorkOrderData?.JobSite?.CustomerStreetUnitAddress,
                    Convert.ToDecimal(SelectedEstimateOption?.TotalApprovedPrice));



                    // Opens when the approved price is zero or more, or when a discount already
                    // exists and can still be changed.
                    if (SelectedEstimateOption?.TotalApprovedPrice >= 0 || SelectedEstimateOption?.TotalDiscount != 0)
                    {
                        var keyboardHelper = DependencyService.Get<IKeyboardHelper>();
                        keyboardHelper.HideKeyboard();

                        await NavigationService.NavigateToAsync<DiscountSelectorViewModel>(disCountSelectorParameter);
                    }
                    else
                    {
                        await DialogService?.ShowAlertAsync(AppResources.NotApplyDiscount, "", AppResources.OkButtonTitle);
                    }
                }

                discountTaps = 0;
            }
        }

        public async Task OnTotalPaidEvent()
        {
            // Same repeat-tap guard as the discount handler.
            if (totalPaidTap == 0)
            {
                totalPaidTap += 1;
                LoggerService.ACTrackEvent("EstimateOption_View", "Open Total Paid");
                // No payment record or zero paid opens nothing.
                if (WorkOrderData?.Payment?.TotalPaid > 0)
                {
                    await
                    NavigationService.NavigateToAsync<TotalPaidViewModel>(new { WorkOrderData, Mode });
                }
                totalPaidTap = 0;
            }
        }

        public async Task<string> OnGetSignatureAsync()
        {
            // No strokes yields an empty string, not an image.
            if (Signature.Points is not null && Signature?.Points?.Count() > 0)
            {
                using (var stream = await Signature?.GetImageStreamAsync(SignatureImageFormat
                    .Png, true))
                {
                    return Convert.ToBase64String(await stream.ReadFully());
                }
            }
            return await Task.Run(() => string.Empty);
        }
        #endregion
    }
}
