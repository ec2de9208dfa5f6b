using System;
using System.Threading.Tasks;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;
using FSMobileApp.Models.Ticket;
using Telerik.XamarinForms.DataControls.ListView;

namespace FSMobileApp.Views
{
    public partial class WorkOrderDetailsView : WorkOrderBaseView
    {
        private const int MAX_LINE = 3;
        private int SwipeMaxOffset;
        private bool itemSwipeCalled;

        public WorkOrderDetailsView() : base()
        {
            InitializeComponent();
            this.CloseButton.Clicked += CloseButton_Clicked;
        }

        void CloseButton_Clicked(object sender, EventArgs e)
        {
            this.NoteDetailPopup.IsOpen = false;
        }

        void Handle_ItemSwipeCompleted(object sender, ItemSwipeCompletedEventArgs e)
        {
            var itemList = sender as Telerik.XamarinForms.DataControls.RadListView;

            // No swiping event came after the swipe started, so the item is closed instead of
            // staying partly open.
            if (!itemSwipeCalled)
            {
                itemList.EndItemSwipe(false);
            }
        }

        void Handle_ItemSwiping(object sender, ItemSwipingEventArgs e)
        {
            var itemList = sender as Telerik.XamarinForms.DataControls.RadListView;
            var ticketItem = e.Item as WorkTicketItem;
            itemSwipeCalled = true;

            // The offset is negative for a left swipe, so a left swipe as wide as the width-based
            // threshold deletes the item.
            if (e.Offset <= -SwipeMaxOffset)
            {
                ((WorkOrderDetailsViewModel)BindingContext)?.DeleteItem(ticketItem);
            }
            else
            {
                // A swipe right or back to the start closes the item.
                if (e.Offset >= 0)
                {
                    itemList.EndItemSwipe(false);
                }
                else
                {
                    itemList.SwipeOffset = new Thickness(0, 0, ConstantVariables.SwipeMinOffset, 0);
                }
            }
        }

        void ItemSwipeStarting(object sender, ItemSwipeStartingEventArgs e)
        {
            itemSwipeCalled = false;
            // This is recomputed at every swipe start so the threshold follows the current page
            // width after rotation.
            SwipeMaxOffset = Convert.ToInt32(Application.Current?.MainPage?.Width * ConstantVariables.SwipeOffsetFactor);
            (sender as Telerik.XamarinForms.DataControls.RadListView).SwipeOffset = new Thickness(0, 0, SwipeMaxOffset, 0);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // An open swipe was sized for the old width, so it is closed.
            WorkOrderItemList?.EndItemSwipe(false);

            DeletePopupContainer.ChangeWidth = width;
            LongTextPopup.ChangeWidth = width;
            this.GridInnerLayout.WidthRequest = width;
        }

        protected override bool OnBackButtonPressed()
        {
            BackToWorkOrder();
            // Returning true stops the default back navigation; the view model handles going home.
            return true;
        }

        public async Task BackToWorkOrder()
        {
            var viewModel = this.BindingContext as WorkOrderDetailsViewModel;

            if (viewModel != null) await viewModel.BackToHomePressed();
        }
    }
}
