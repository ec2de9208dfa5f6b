using System;
using System.Linq;
using System.Threading.Tasks;
using FSMobileApp.Extension;
using FSMobileApp.Models;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Ticket;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using SignaturePad.Forms;
using Xamarin.Forms;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Resx;

namespace FSMobileApp.ViewModels
{
    public partial class EstimateOptionViewModel : ViewModelBase
    {
        #region Private Methods

        /// <summary>
        /// Subscribing an instance to dynamically listen to changes in discounts and taxes
        /// </summary>
        public void SubscribeMessageCenterForTotalTabs()
        {
            // Discount
            // Unsubscribe the import event.
            MessagingCenter.Unsubscribe<DiscountSelectorViewModel, FSMobileApp.Models.Ticket.Discount>(this, "DiscountObject");

            // Subscribe the import event.
            MessagingCenter.Subscribe<DiscountSelectorViewModel, FSMobileApp.Models.Ticket.Discount>(this, "DiscountObject", (sender, arg) =>
            {
                // Discount messages are ignored until a payment exists, and a null discount leaves
                // the current totals as they are.
                if (Estimate?.Payment != null && arg != null)
                {
                        // Make Save button for Discount Tab enable
                        ToggleTotalSaveButton();

                        // The discount is stored on the option before recalculating, so the option
                        // and the figures derived from it stay in step.
                        this.SelectedEstimateOption.Discount = arg;
                        this.ticketService.PerformedCalculationsFromEstimate(this.SelectedEstimateOption, Estimate, this.SelectedEstimateOption?.Discount, this.WorkTicketItems.ToList());

                        // A null amount converts to 0. Example: 200 approved + 16 tax - 20
                        // discount = 196.
                        TotalAmount = Convert.ToDouble(this.SelectedEstimateOption?.TotalApprovedPrice) + Convert.ToDouble(this.SelectedEstimateOption?.TaxedAmount) - Convert.ToDouble(this.SelectedEstimateOption?.TotalDiscount);
                }
            });

            // Tax
            // Unsubscribe the import event.
            MessagingCenter.Unsubscribe<TaxSelectorViewModel, TaxGroupDTO>(this, "NetTaxableObject");

            // Subscribe the import event.
            MessagingCenter.Subscribe<TaxSelectorViewModel, TaxGroupDTO>(this, "NetTaxableObject", (sender, arg) =>
            {
                // A null tax group, or an estimate without a payment, leaves tax and totals
                // unchanged.
                if (arg != null)
                {
                    if (Estimate?.Payment != null)
                    {
                        // Make Save button for Discount Tab enable
                        ToggleTotalSaveButton();

                        // The group object and its ID are both set so they always name the same
                        // tax group.
                        Estimate.Payment.TaxGroup = arg;
                        Estimate.Payment.TaxGroupID = arg.ID;

                        this.ticketService.PerformedCalculationsFromEstimate(this.SelectedEstimateOption, Estimate, this.SelectedEstimateOption.Discount, this.WorkTicketItems?.ToList());

                        // Same formula as the discount handler, so both paths give the same total.
                        TotalAmount = Convert.ToDouble(this.SelectedEstimateOption?.TotalApprovedPrice) + Convert.ToDouble(this.SelectedEstimateOption?.TaxedAmount) - Convert.ToDouble(this.SelectedEstimateOption?.TotalDiscount);
                    }
                }
            });
        }

        /// <summary>
        /// Calculate Total Savings
        /// </summary>
        private void CalculateTotalSavings()
        {
            // With no items, the previous savings text is left as it is. A savings of zero or less
            // clears the text.
            if (WorkTicketItems?.Count > 0)
            {
                var totalSavings = Utility.GetTotalSavings(WorkTicketItems?.ToList());
                TotalSavings = totalSavings > 0 ? string.Format(AppResources.TotalSavingsText, totalSavings) : string.Empty;
            }
        }

        /// <summary>
        /// Get basic calculations like Subtotal, total savings, NetTaxable, taxes and total price
        /// </summary>
        public async Task GetCalculationsInTotalTab()
        {
            // Savings come only from the ticket items, so they can be worked out before the
            // payment exists.
            CalculateTotalSavings();

            // Initialize the payment if it is null
            if (Estimate?.Payment == null)
            {
                // A new payment shares the estimate's ID and starts with the job site's tax group.
                Estimate.Payment = new Payment()
                {
                    ID = Estimate.ID,
                    TaxGroupID = WorkOrderData?.JobSite?.TaxGroupID,
                };
            }

            // Awaited before the calculations below, so they run only after the subtotal lookup
            // has finished.
            await this.ticketService.GetSubTotalFromDB(Estimate?.Payment, SelectedEstimateOption?.Discount, this.WorkTicketItems.ToList());
            this.ticketService.PerformedCalculationsFromEstimate(this.SelectedEstimateOption, Estimate, this.SelectedEstimateOption?.Discount, this.WorkTicketItems.ToList());

            TotalAmount = Convert.ToDouble(this.SelectedEstimateOption?.TotalApprovedPrice) + Convert.ToDouble(this.SelectedEstimateOption?.TaxedAmount) - Convert.ToDouble(this.SelectedEstimateOption?.TotalDiscount);
        }

        /// <summary>
        /// Retrieving saving signature image
        /// </summary>
        private void AlreadySaveSignatures()
        {
            if (!string.IsNullOrEmpty(WorkOrderData.Payment.CustomerSignImg))
            {
                // The factory decodes the Base64 text each time the image asks for a stream, so
                // every read gets a fresh stream.
                CustomerSignImage = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(WorkOrderData.Payment.CustomerSignImg)));
                CustomerSignBtnTitle = string.Empty;
                // A saved signature hides the sign button title and sets IsCustomer to false.
                IsCustomer = false;
            }
        }

        /// <summary>
        /// Pay button Job Processing command
        /// </summary>
        private async void PayClicked()
        {
            if (IsEditable)
            {
                // Acts as a double-tap guard. A second tap while navigation is pending is ignored
                // until the counter is reset below.
                if (payTaps == 0)
                {
                    payTaps++;
                }
                else
                {
                    return;
                }

                LoggerService.ACTrackEvent(AnalyticsConstants.EstimateOption_View, "Open Payment");
                await this.NavigationService.NavigateToAsync<PaymentViewModel>(new Tuple<Payment, double, bool>(this.WorkOrderData.Payment, TotalAmount, false), false);
                // The counter is reset only after navigation returns. If navigation throws, the
                // counter stays at 1 and later taps are ignored.
                payTaps = 0;
            }
        }

        /// <summary>
        /// On Taxed Label Clicked
        /// </summary>
        /// <returns>Task</returns>
        private async Task TaxLabelClicked()
        {
            // This guard runs before the IsEditable check, and the counter is reset on both paths.
            if (taxTaps == 0)
            {
                taxTaps++;
            }
            else
            {
                return;
            }

            if (IsEditable)
            {
                LoggerService.ACTrackEvent(AnalyticsConstants.EstimateOption_View, "Open Tax Selector");

                // The selector opens with the current group's DTO and the option's net taxable
                // amount. Its choice comes back through the "NetTaxableObject" message.
                var taxGroup = await DataManager.Instance.TaxGroupService.GetWithChildren(Estimate?.Payment?.TaxGroupID, 1);
                var taxGroupDto = taxGroup?.ToAutoMap<TaxGroupDTO>();
                await this.NavigationService.NavigateToAsync<TaxSelectorViewModel>(new Tuple<TaxGroupDTO, decimal?>(taxGroupDto, this.SelectedEstimateOption?.NetTaxable), false);
            }
            taxTaps = 0;
        }

        /// <summary>
        /// On Discount Clicked
        /// </summary>
        private async void DiscountClicked()
        {
            if (IsEditable)
            {
                LoggerService.ACTrackEvent(AnalyticsConstants.EstimateOption_View, "Open Discount Selector");
                // The chosen discount comes back through the "DiscountObject" message.
                await this.NavigationService.NavigateToAsync<DiscountSelectorViewModel>(this.TotalAmount, false);
            }
        }

        /// <summary>
        /// On Total Paid field clicked
        /// </summary>
        /// <returns>Task</returns>
        private async Task TotalPaidClicked()
        {
            if (IsEditable)
            {
                LoggerService.ACTrackEvent(AnalyticsConstants.EstimateOption_View, "Open Total Paid Popup");
                await NavigationService.NavigateToPopupAsync<TotalPaidPopupViewModel>(SelectedEstimateOption?.TotalPaid, popupData: new PopupDTO()
                {
                    Message = AppResources.TotalPaid,
                    TopHeaderTitle = AppResources.Cancel,
                    BottomLeftButtonTitle = AppResources.Cancel,
                    BottomRightButtonClicked = (totalPaid) =>
                    {
                        // TotalPaid must be set before the remaining balance is worked out,
                        // because that balance is calculated from this option.
                        SelectedEstimateOption.TotalPaid = (decimal)totalPaid;

                        // Update remaining balance
                        SelectedEstimateOption.RemainingBalance = ticketService.CalculateRemainingBalance(SelectedEstimateOption, Estimate);

                        // Make Save button for Adjust Tab enable
                        ToggleTotalSaveButton();
                    }
                });
            }
        }

        /// <summary>
        /// On Warranty Clicked
        /// </summary>
        private async void WarrantyClicked()
        {
            if (IsEditable)
            {
                // The event is logged even for taps that the guard below then ignores.
                LoggerService.ACTrackEvent(AnalyticsConstants.FINISH_AND_PAY, "Open Warranty");

                if (warrantyTaps == 0)
                {
                    warrantyTaps++;
                }
                else
                {
                    return;
                }

                IsBusy = true;

                var warrantyTerms = await DataManager.Instance.WarrentyTermService.Get(1);

                if (warrantyTerms?.Count > 0)
                {
                    // If no term matches the payment's warranty ID, the screen still opens, with
                    // empty content.
                    var content = warrantyTerms?.FirstOrDefault(x => x.ID == WorkOrderData.Payment.WarrantyTrackerID)?.Content;
                    content = !string.IsNullOrEmpty(content) ? content : string.Empty;
                    await this.NavigationService.NavigateToAsync<WarrantyTermsViewModel>(content, false);
                }
                else
                {
                    // An alert is shown only when no warranty terms exist at all.
                    await this.DialogService.ShowAlertAsync(AppResources.NoWarrantyTerms, string.Empty, AppResources.OkButtonTitle);
                }

                IsBusy = false;
            }

            // Reset on every path, including when the option is not editable.
            warrantyTaps = 0;
        }

        /// <summary>
        /// Customer Signature Clicked
        /// </summary>
        private void CustomerSignatureClicked()
        {
            if (IsEditable)
            {
                LoggerService.ACTrackEvent(AnalyticsConstants.FINISH_AND_PAY, "Open Customer Signature popup");

                SignaturePopup = true;
                // Opening the popup clears any unaccepted signature, so the pad always starts
                // empty.
                ClearSignatureClicked();
            }
        }

        /// <summary>
        /// Clear Signature Clicked
        /// </summary>
        private void ClearSignatureClicked()
        {
            LoggerService.ACTrackEvent(AnalyticsConstants.FINISH_AND_PAY, "Clear Customer Signature");

            // Only the temporary image is cleared. A signature that was already accepted stays in
            // CustomerSignImg.
            WorkOrderData.Payment.TempCustomerSignImg = string.Empty;
            SignatureText = string.Empty;
            Signature?.Clear();
        }

        /// <summary>
        /// Stroke Complete Method
        /// </summary>
        /// <param name="signaturePadView">signaturePadView object of type SignaturePadView</param>
        /// <returns>returns a task</returns>
        public async Task StrokeComplete(SignaturePadView signaturePadView)
        {
            // The pad is kept so that Clear can wipe it later.
            Signature = signaturePadView;

            SignatureFunc = async () =>
            {
                // Each stroke re-encodes the whole pad as PNG and then Base64, off the UI thread.
                return await Task.Run(async () =>
                {
                    using (var image = await Signature.GetImageStreamAsync(SignatureImageFormat.Png))
                    {
                        using (var memoryStream = new System.IO.MemoryStream())
                        {
                            await image.CopyToAsync(memoryStream);
                            byte[] imageAsBytes = memoryStream.ToArray();
                            if (imageAsBytes != null)
                            {
                                return Convert.ToBase64String(imageAsBytes);
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }
                    }
                });
            };

            SignatureText = await SignatureFunc.Invoke();
            // SignatureText and the temporary image always hold the same encoded signature.
            WorkOrderData.Payment.TempCustomerSignImg = SignatureText;
        }

        /// <summary>
        /// Signature Cancel PopupClicked
        /// </summary>
        private void SignatureCancelPopupClicked()
        {
            LoggerService.ACTrackEvent(AnalyticsConstants.FINISH_AND_PAY, "Cancel Signature popup");

            ClearSignatureClicked();
            SignaturePopup = false;
        }

        /// <summary>
        /// Signature Accept Popup Clicked
        /// </summary>
        private async void SignatureAcceptPopupClicked()
        {
            // An empty pad is rejected and the popup stays open.
            if (string.IsNullOrEmpty(SignatureText))
            {
                await DialogService.ShowAlertAsync("Customer signature cannot be empty.", string.Empty, "Ok");
                return;
            }

            LoggerService.ACTrackEvent(AnalyticsConstants.FINISH_AND_PAY, "Accept Signature popup");

            SignaturePopup = !SignaturePopup;
            // The signature is copied from the temporary image to the stored one only when the
            // user accepts.
            WorkOrderData.Payment.CustomerSignImg = WorkOrderData.Payment.TempCustomerSignImg;
            CustomerSignImage = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(SignatureText)));
            CustomerSignBtnTitle = string.Empty;
            SignaturePopup = false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Toggling total save button
        /// </summary>
        public void ToggleTotalSaveButton()
        {
            // Both flags are set so the edit state and the total tab are each treated as changed.
            this.IsEditChangedDirty = true;
            this.IsTotalTabDirty = true;
        }

        #endregion
    }
}
