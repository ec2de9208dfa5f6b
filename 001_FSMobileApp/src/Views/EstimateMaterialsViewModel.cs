/*
 * Handles swipe-to-delete for the material rows of an estimate. A swipe start clears a shared flag
 * and sizes the reveal from the main page width; swiping past that width deletes the row through
 * the bound EstimateOptionViewModel, and a swipe that completes without any swiping event is
 * closed.
 */
namespace FSMobileApp.Views
{
    using FSMobileApp.ViewModels;
    using FSMobileApp.ViewModels.Base;

    using System;

    using Xamarin.Forms;

    public partial class EstimateMaterialsView : ContentView
    {
        /// <summary>
        /// Right-side reveal width, recomputed at every swipe start; a swipe offset at or below its
        /// negative triggers deletion.
        /// </summary>
        private int SwipeMaxOffset;
        /// <summary>
        /// Set by the swiping handler and cleared at swipe start, so the completion handler can
        /// tell whether any swiping happened in between.
        /// </summary>
        private bool itemSwipeCalled = false;


        private void Handle_ItemSwipeCompleted(object sender, Telerik.XamarinForms.DataControls.ListView.ItemSwipeCompletedEventArgs e)
        {
            var listView = sender as Telerik.XamarinForms.DataControls.RadListView;
            if (!itemSwipeCalled)
            {
                listView.EndItemSwipe(false);
            }
        }

        private void Handle_ItemSwiping(object sender, Telerik.XamarinForms.DataControls.ListView.ItemSwipingEventArgs e)
        {
            var listView = sender as Telerik.XamarinForms.DataControls.RadListView;
            var material = e.Item as Models.Ticket.MaterialsRequired;
            itemSwipeCalled = true;
            // With SwipeMaxOffset 200, an offset of -250 deletes, 0 or more closes the swipe, and
            // -100 snaps the reveal to the minimum offset.
            if (e.Offset <= -SwipeMaxOffset)
            {
                ((EstimateOptionViewModel)BindingContext)?.DeleteMatItem(material);
            }
            else if (e.Offset >= 0)
            {
                listView.EndItemSwipe(false);
            }
            else
            {
                listView.SwipeOffset = new Thickness(0, 0, ConstantVariables.SwipeMinOffset, 0);
            }
        }

        private void ItemSwipeStarting(object sender, Telerik.XamarinForms.DataControls.ListView.ItemSwipeStartingEventArgs e)
        {
            itemSwipeCalled = false;
            // It removes Controls from screen and create again,  So value of MainPage may goes 0.
            SwipeMaxOffset = Convert.ToInt32(Application.Current?.MainPage?.Width * ConstantVariables.SwipeOffsetFactor);
            (sender as Telerik.XamarinForms.DataControls.RadListView).SwipeOffset = new Thickness(0, 0, SwipeMaxOffset, 0);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Ending Swipe when Rotate the App so that Start Swipe came correct.
            listView?.EndItemSwipe(false);

            // Sending again communicate to DeletePopup to update its width. const enabled when App is Rotate.
            DeletePopupContainer.ChangeWidth = width;
            LongDescriptionTextPopup.ChangeWidth = width;
        }
    }
}
