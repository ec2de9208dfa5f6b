using System;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views.Templates;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EstimatePricebookItemsView : ContentView
    {
        #region Private members

        /// <summary>
        /// The swipe item max offset.
        /// </summary>
        private int SwipeMaxOffset;

        /// <summary>
        /// To Prevent Swipe Ended AFter SwipeEnded
        /// </summary>
        private bool itemSwipeCalled = false;
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="T:FSMobileApp.Views.EstimatePricebookItemsView"/> class.
        /// </summary>
        public EstimatePricebookItemsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Validate item swipe ended , remove swipe incase item moved further 
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">The e item swipe ended event arguments.</param>
        void Handle_ItemSwipeCompleted(object sender, Telerik.XamarinForms.DataControls.ListView.ItemSwipeCompletedEventArgs e)
        {
            var radListView = sender as RadListView;

            // No swiping event since the swipe started, so the max offset set at start is not left
            // open.
            if (!itemSwipeCalled)
            {
                radListView.EndItemSwipe(false);
            }
        }
        /// <summary>
        /// Swiping Event , call respective method if swiping is sucessfull
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">The e ItemSwipingEventArgs event arguments.</param>
        void Handle_ItemSwiping(object sender, ItemSwipingEventArgs e)
        {
            var radListView = sender as RadListView;
            var selectItem = e.Item as WorkTicketItem;

            // Marks that this swipe got an outcome, so the completed handler keeps it.
            itemSwipeCalled = true;
            // Left swipes give negative offsets. Reaching the max offset deletes, zero or right
            // cancels, and anything between narrows the reveal to the button width.
            if (e.Offset <= -(SwipeMaxOffset)
            )
            {
                // means call delete function
                ((EstimateOptionViewModel)BindingContext)?.DeleteItem(selectItem);
            }
            else if (e.Offset >= 0)
            {
                // means no right swipe allowed , just end the swipe
                radListView.EndItemSwipe(false);
            }
            else
            {
                // show red delete button
                radListView.SwipeOffset = new Thickness(0, 0, ConstantVariables.SwipeMinOffset, 0);
            }
        }

        /// <summary>
        /// Event handles the List Swipe Starting
        /// </summary>
        /// <param name="sender">object type argument which fires the event.</param>
        /// <param name="e">event data of the item.</param>
        private void ItemSwipeStarting(object sender, ItemSwipeStartingEventArgs e)
        {
            // Flag is reset per swipe so the completed handler can tell whether swiping fired. Max
            // offset is the main page width times the factor, rounded to an int. With no main page
            // the nullable product is null and converts to 0.
            itemSwipeCalled = false;
            // Setting the SwipeMaxOffset
            SwipeMaxOffset = Convert.ToInt32(Application.Current?.MainPage?.Width * ConstantVariables.SwipeOffsetFactor);
            // Setting the Swipe offset to SwipeMaxOffset after swipe start
            (sender as RadListView).SwipeOffset = new Thickness(0, 0, SwipeMaxOffset, 0); ;
        }
        /// <summary>
        /// Handles orientation changes
        /// to resize work order item popup container 
        /// and close swipe
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The max offset came from the old width, so open swipes are closed.
            WorkOrderItemList?.EndItemSwipe(false);
            DeletePopupContainer.ChangeWidth = width;
        }
    }
}
