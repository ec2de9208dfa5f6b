using System;
using System.Threading.Tasks;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;

namespace FSMobileApp.Views
{
    public partial class MaterialsRequiredView : WorkOrderBaseView
    {
        #region Swiping properties

        int SwipeMaxOffset;
        bool itemSwipeCalled;

        #endregion

        #region constructor

        public MaterialsRequiredView()
        {
            InitializeComponent();
        }

        #endregion
        #region events

        void Handle_ItemSwipeCompleted(object sender, Telerik.XamarinForms.DataControls.ListView.ItemSwipeCompletedEventArgs e)
        {
            var listView = sender as Telerik.XamarinForms.DataControls.RadListView;

            // No swiping event arrived for this gesture, so the row is closed.
            if (!itemSwipeCalled)
            {
                listView.EndItemSwipe();
            }
        }

        void Handle_ItemSwiping(System.Object sender, Telerik.XamarinForms.DataControls.ListView.ItemSwipingEventArgs e)
        {
            var listView = sender as Telerik.XamarinForms.DataControls.RadListView;
            var item = e.Item as FSMobileApp.Models.Ticket.MaterialsRequired;
            itemSwipeCalled = true;

            // Offsets are negative for this swipe direction, so only a swipe at least as far as
            // the threshold deletes. Shorter swipes snap to the partial reveal.
            if (e.Offset <= -SwipeMaxOffset)
            {
                ((MaterialsRequiredViewModel)BindingContext)?.DeleteMatItem(item);
            } else if (e.Offset >= 0) {
                listView.EndItemSwipe();
            } else {
                listView.SwipeOffset = new Thickness(0, 0, ConstantVariables.SwipeMinOffset, 0); 
            }
        }

        void ItemSwipeStarting(System.Object sender, Telerik.XamarinForms.DataControls.ListView.ItemSwipeStartingEventArgs e)
        {
            itemSwipeCalled = false;
            // Recomputed per swipe so the delete threshold tracks the current page width, e.g.
            // width 400 and factor 0.5 give 200. Without a main page the value is 0.
            SwipeMaxOffset = Convert.ToInt32((Application.Current?.MainPage?.Width * ConstantVariables.SwipeOffsetFactor));
            var swipeRadListView = sender as Telerik.XamarinForms.DataControls.RadListView;
            swipeRadListView.SwipeOffset = new Thickness(0, 0, SwipeMaxOffset, 0);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Close any open row because its threshold came from the old width.
            listView?.EndItemSwipe();
            DeletePopupContainer.ChangeWidth = width;
            LongDescriptionTextPopup.ChangeWidth = width;
        }

        protected override bool OnBackButtonPressed()
        {
            BackToWorkOrder();
            // Returning true stops the default back navigation.
            return true;
        }

        public async Task BackToWorkOrder()
        {
            if (BindingContext is MaterialsRequiredViewModel vm)
                await vm.BackToHomePressed();
        }
        #endregion
    }
}
