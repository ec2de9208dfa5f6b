using FSMobileApp.Constants;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;

namespace FSMobileApp.Views
{
    public partial class WorkOrderDetailsView : WorkOrderBaseView
    {
        public WorkOrderDetailsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            // The cast throws if BindingContext is set to some other type. A null context is let
            // through, so the lifecycle message is simply skipped while no view model is bound.
            WorkOrderDetailsViewModel viewModel = (WorkOrderDetailsViewModel)BindingContext;

            if (viewModel != null)
            {
                // Subscribers learn that this work order screen is showing through this message,
                // sent after the base page has run its own appearing work.
                viewModel.NotificationCenter.NotifyMessageToSubscriber(this, MessageKeys.WorkOrderDetailOnAppearingNotification);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            WorkOrderDetailsViewModel viewModel = (WorkOrderDetailsViewModel)BindingContext;

            if (viewModel != null)
            {
                viewModel.NotificationCenter.NotifyMessageToSubscriber(this, MessageKeys.WorkOrderDetailOnDisappearedNotification);
            }
        }

        /// <summary>
        /// Unlike the lifecycle overrides, the swipe handlers do not check for null, so a swipe
        /// needs a bound WorkOrderDetailsViewModel.
        /// </summary>
        private void Handle_ItemSwiping(object sender, ItemSwipingEventArgs e)
        {
            WorkOrderDetailsViewModel viewModel = (WorkOrderDetailsViewModel)BindingContext;
            viewModel.HandleSwipingAction();
        }

        private void Handle_ItemSwipeCompleted(object sender, ItemSwipeCompletedEventArgs e)
        {
            WorkOrderDetailsViewModel viewModel = (WorkOrderDetailsViewModel)BindingContext;
            viewModel.HandleItemSwipeCompleted();
        }

        private void ItemSwipeStarting(object sender, ItemSwipeStartingEventArgs e)
        {
            WorkOrderDetailsViewModel viewModel = (WorkOrderDetailsViewModel)BindingContext;
            viewModel.HandleItemSwipeStarting();
        }
    }
}
