/*
 * Lists the paid details of a work order's payment, lets the user remove entries through a
 * confirmation popup when the order is in edit mode, and opens a comment popup for one entry in
 * view or edit form. Initialize reads the ticket and mode from the navigation data and fills the
 * bound properties. Each deleted entry is taken out of the shown collection and kept in a local
 * list. On back navigation, that list and the comment-edited flag are sent through MessagingCenter
 * before the page is popped back to the finish-and-pay view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;

namespace FSMobileApp.ViewModels
{
    public class TotalPaidViewModel : ViewModelBase
    {
        /// <summary>
        /// Guards against repeated back presses: 0 while idle, 1 while a back navigation is in
        /// progress, and reset to 0 once the pop has completed.
        /// </summary>
        int backTaps;
        /// <summary>
        /// Collects every entry removed on this page so it can be sent back on leaving; Initialize
        /// recreates it, so deletions never carry over between visits.
        /// </summary>
        List<PaidDetail> deletedTotalPaids;

        Payment workOrderPayment;
        ObservableCollection<PaidDetail> viewTotalPaids;
        bool showPayPopup;
        PaidDetail paymentToDelete;
        bool editable;
        WorkOrderMode mode;

        PaidDetail selectedPaidDetailItem;
        bool isCommentPopup;
        bool isCommentEditable;
        bool isCommentEdited;

        /// <summary>
        /// Get or set WorkOrderPayment
        /// </summary>
        public Payment WorkOrderPayment
        {
            get { return workOrderPayment; }
            set
            {
                workOrderPayment = value;
                RaisePropertyChanged(() => WorkOrderPayment);
            }
        }

        /// <summary>
        /// Get or set ViewTotalPaids
        /// </summary>
        public ObservableCollection<PaidDetail> ViewTotalPaids
        {
            get { return viewTotalPaids; }
            set
            {
                viewTotalPaids = value;
                // Renumbers items 0, 1, 2 and so on in collection order whenever a new collection
                // is assigned; a null collection is stored without renumbering.
                int automationIndex = 0;
                viewTotalPaids?.ForEach(x =>
                {
                    x.AutomationIndex = automationIndex++;
                });

                RaisePropertyChanged(() => ViewTotalPaids);
            }
        }

        /// <summary>
        /// Gets or sets the show pay popup.
        /// </summary>
        public bool ShowPayPopup
        {
            get { return showPayPopup; }
            set { showPayPopup = value; RaisePropertyChanged(() => ShowPayPopup); }
        }

        /// <summary>
        /// Get or set PaymentToDelete
        /// </summary>
        public PaidDetail PaymentToDelete
        {
            get { return paymentToDelete; }
            set
            {
                paymentToDelete = value;
                RaisePropertyChanged(() => PaymentToDelete);
            }
        }

        /// <summary>
        /// Get or set Editable
        /// </summary>
        public bool Editable
        {
            get { return editable; }
            set
            {
                editable = value;
                RaisePropertyChanged(() => Editable);
            }
        }

        /// <summary>
        /// Gets or sets the Mode property value
        /// </summary>
        public WorkOrderMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                RaisePropertyChanged(() => Mode);
            }
        }

        public PaidDetail SelectedPaidDetailItem
        {
            get { return selectedPaidDetailItem; }
            set
            {
                selectedPaidDetailItem = value;
                RaisePropertyChanged(() => SelectedPaidDetailItem);
            }
        }

        public bool IsCommentPopup
        {
            get { return isCommentPopup; }
            set
            {
                isCommentPopup = value;
                RaisePropertyChanged(() => IsCommentPopup);
            }
        }

        public bool IsCommentEditable
        {
            get { return isCommentEditable; }
            set
            {
                isCommentEditable = value;
                RaisePropertyChanged(() => IsCommentEditable);
            }
        }

        public bool IsCommentEdited
        {
            get { return isCommentEdited; }
            set
            {
                isCommentEdited = value;
                RaisePropertyChanged(() => IsCommentEdited);
            }
        }

        /// <summary>
        /// Initialize Total Paid view model
        /// </summary>
        /// <param name="navigationData">Data needs to be passed while view model initialization</param>
        /// <returns>initializetion task</returns>
        public override async Task Initialize(object navigationData)
        {
            IsBusy = true;
            deletedTotalPaids = new List<PaidDetail>();
            if (navigationData != null)
            {
                // Runtime binding: navigationData is the Tuple of (ticket, mode) that Finish & Pay
                // passes; the ticket's Payment.PaidDetails are listed.
                dynamic data = navigationData;
                Mode = data.Item2;
                // Only Edit mode makes the page editable, and DeleteClicked checks this flag
                // before it opens the delete popup.
                Editable = Mode == WorkOrderMode.Edit;
                WorkOrderPayment = data.Item1.Payment;
                // Data.Item1 is read twice, once for the payment and once for its paid details, so
                // both come from the same ticket.
                ViewTotalPaids = data.Item1.Payment.PaidDetails;
            }

            IsBusy = false;

            await base.Initialize(navigationData);
        }

        #region Commands

        /// <summary>
        /// Each read of these properties builds a new Command instance that wraps the matching
        /// method.
        /// </summary>
        public ICommand BackPressed => new Command(async () => await BackToWorkOrderTotal());

        public ICommand DeletePopupCommand => new Command<PaidDetail>(DeleteClicked);

        public ICommand CancelCommand => new Command(CancelDeletePopup);

        public ICommand DeleteCommand => new Command<object>(async (paymentItem) => await Delete(paymentItem));

        public ICommand OnCommentEditCommand => new Command<PaidDetail>((paidDetail) => OnCommentEdit(paidDetail));

        public ICommand OnCommentViewCommand => new Command<PaidDetail>((paidDetail) => OnCommentView(paidDetail));

        /// <summary>
        /// Navigate back to the finish and pay page
        /// </summary>
        /// <returns></returns>
        public async Task BackToWorkOrderTotal()
        {
            // The first tap goes on; any tap made before the pop finishes returns at once, so the
            // messages are not sent twice.
            if (backTaps == 0)
            {
                backTaps++;
            }
            else
            {
                return;
            }

            // Log Event to Azure
            LoggerService.ACTrackEvent(TOTAL_PAID, "Back", null);
         
            // Both messages are sent before the pop, so subscribers get the deleted entries and
            // the comment flag before the previous page is shown again.
            MessagingCenter.Send<TotalPaidViewModel, List<PaidDetail>>(this, "DeletedTotalPaids", deletedTotalPaids);   
            MessagingCenter.Send<TotalPaidViewModel, bool>(this, "CommentEdited", IsCommentEdited);

            await NavigationService.NavigateToPopAsync<FinishPayViewModel>();
            // Resetting the counter after the awaited pop lets a later visit to this page go back
            // again.
            backTaps = 0;
        }

        public void DeleteClicked(PaidDetail paidDetail)
        {
            // Log Event to Azure
            LoggerService.ACTrackEvent(TOTAL_PAID, "Open delete popup", null);

            // Outside edit mode the tap is still logged, but no popup opens and nothing is marked
            // for deletion.
            if (Editable)
            {
                PaymentToDelete = paidDetail;
                ShowPayPopup = true;
            }
        }

        /// <summary>
        /// Cancels the delete popup.
        /// </summary>
        public void CancelDeletePopup()
        {
            // Log Event to Azure
            LoggerService.ACTrackEvent(TOTAL_PAID, "Cancel delete", null);
         
            ShowPayPopup = false;
        }

        /// <summary>
        /// Deletes the payment.
        /// </summary>
        /// <param name="itemToDelete">Item to delete.</param>
        public async Task Delete(object itemToDelete)
        {
            LoggerService.ACTrackEvent(TOTAL_PAID, "Delete", null);
         
            // The popup is closed and the busy flag is raised before the short delay, so the busy
            // state shows before the list changes.
            ShowPayPopup = false;
            IsBusy = true;            
            await Task.Delay(500);
            // An argument that is not a PaidDetail skips the removal, but the items are still
            // renumbered below.
            if (itemToDelete is PaidDetail paidDetail)
            {
                ViewTotalPaids?.Remove(paidDetail);
                // The entry is recorded even if Remove found nothing to remove, so the list of
                // deletions follows the calls made here.
                deletedTotalPaids.Add(paidDetail);
            }
            // After a removal the remaining items are renumbered with no gaps; removing the middle
            // item of three (0, 1, 2) leaves two items numbered 0 and 1.
            int automationIndex = 0;
            viewTotalPaids?.ForEach(x =>
            {
                x.AutomationIndex = automationIndex++;
            });
            IsBusy = false;
        }

        /// <summary>
        /// Comment edit action
        /// </summary>
        /// <param name="paidDetail">The paid detail</param>
        private void OnCommentEdit(PaidDetail paidDetail)
        {
            // The edit and view actions share SelectedPaidDetailItem and the popup flag; only
            // IsCommentEditable tells the two modes apart.
            SelectedPaidDetailItem = paidDetail;
            IsCommentEditable = true;
            IsCommentPopup = true;
        }

        /// <summary>
        /// Comment view action
        /// </summary>
        /// <param name="paidDetail">The paid detail</param>
        private void OnCommentView(PaidDetail paidDetail)
        {
            SelectedPaidDetailItem = paidDetail;
            // In view mode the same popup opens read-only; IsCommentEdited is not changed here,
            // and its current value is what BackToWorkOrderTotal sends.
            IsCommentEditable = false;
            IsCommentPopup = true;
        }
        #endregion
    }
}
