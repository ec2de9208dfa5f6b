/*
 * Shows an estimate's work ticket items in a Telerik RadListView and handles swipe-to-delete on
 * them. The constructor builds each row's template, binding the tap and note commands to the
 * BindingContext of the named view reference. The swipe handlers share two fields:
 * ItemSwipeStarting resets the flag and sizes the swipe from the main page width,
 * Handle_ItemSwiping sets the flag and chooses delete, cancel or reveal by offset, and
 * Handle_ItemSwipeCompleted closes the swipe only when no swiping event followed the start. A size
 * change closes any open swipe and passes the new width to the delete popup container.
 */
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
using FSMobileApp.Helpers;
using FSMobileApp.Views.Templates.Cells;
using FSMobileApp.Models;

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

            // Each row is a WorkOrderItemsCell wrapped in a ListViewTemplateCell; the bindings use
            // the named view as Source, so the commands come from the view's BindingContext rather
            // than from the row's item.
            WorkOrderItemList.ItemTemplate = new DataTemplate(() =>
            {
                WorkOrderItemsCell cell = new WorkOrderItemsCell { AutomationId = "WorkOrderDetailsView_ItemsList_WorkOrderItemsCell" };
                AutomationProperties.SetIsInAccessibleTree(cell, true);
                cell.SetBinding(WorkOrderItemsCell.ItemTapCommandProperty, new Binding { Source = EstimatePricebookItemsViewRef, Path = "BindingContext.ItemDetailCommand" });
                cell.SetBinding(WorkOrderItemsCell.OpenNoteCommandProperty, new Binding() { Source = EstimatePricebookItemsViewRef, Path = "BindingContext.OpenNoteCommand" });
                
                return new ListViewTemplateCell { View = cell };
            });
        }

        /// <summary>
        /// Validate item swipe ended , remove swipe incase item moved further 
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">The e item swipe ended event arguments.</param>
        void Handle_ItemSwipeCompleted(object sender, Telerik.XamarinForms.DataControls.ListView.ItemSwipeCompletedEventArgs e)
        {
            var radListView = sender as RadListView;

            // The flag is still false only when ItemSwipeStarting ran and no swiping event
            // followed, so this swipe is closed here.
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
            // If the swiped item is not a WorkTicketItem, selectItem is null and that null is what
            // DeleteItem receives.
            var selectItem = e.Item as WorkTicketItem;

            // Setting the flag tells Handle_ItemSwipeCompleted that this handler has already dealt
            // with the gesture.
            itemSwipeCalled = true;
            // For example, with SwipeMaxOffset 200, an offset of -200 or less deletes, an offset
            // of -50 leaves the delete button shown, and an offset of 0 or more cancels.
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
            // The flag is reset for every new gesture, so the previous swipe's value cannot carry
            // over. When MainPage is null, the product is null and Convert.ToInt32 turns it into
            // 0.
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
            // An open swipe is closed on resize because its offsets were computed from the old
            // page width.
            WorkOrderItemList?.EndItemSwipe(false);
            // The popup container is given the new width so it can resize with the view, for
            // example after rotation.
            DeletePopupContainer.ChangeWidth = width;
        }

        private DataTemplate CreateDeleteItemTemplate()
        {
            // Passing the factory method means that each realized item gets its own delete grid.
            return new DataTemplate(CreateDeleteItemContent);
        }

        private View CreateDeleteItemContent()
        {
            // The star column takes the free space and the auto column holds the icon and label at
            // the right; the whole grid is red.
            var grid = new Grid
            {
                ColumnSpacing = 0d,
                RowSpacing = 0d,
                BackgroundColor = Color.Red
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var deleteStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Red
            };
            Grid.SetColumn(deleteStack, 1);

            var deleteIcon = new Label
            {
                BackgroundColor = Color.Red,
                Text = MaterialIcon.Delete,
                FontSize = (double)FindStaticResource("MaterialIconSize"),
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(5d, 0d),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)FindStaticResource("WhiteColor"),
                FontFamily = (string)FindStaticResource("MaterialIcon")
            };
            // The AutomationId comes from the item's LineCounter, so a LineCounter of 3 gives
            // "WorkOrderDetailsView_Item_Delete_3".
            deleteIcon.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: "WorkOrderDetailsView_Item_Delete_{0}"));
            Grid.SetColumn(deleteIcon, 0);
            deleteStack.Children.Add(deleteIcon);

            var deleteLabel = new Label
            {
                Style = (Style)FindStaticResource("DeleteLabelStyle")
            };
            deleteLabel.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: "WorkOrderDetailsView_Item_DeleteLabel_{0}"));
            deleteStack.Children.Add(deleteLabel);

            grid.Children.Add(deleteStack);

            var deleteButton = new Button
            {
                BackgroundColor = Color.Transparent,
                Text = "",
                Visual = VisualMarker.Default
            };
            deleteButton.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: "WorkOrderDetailsView_Item_DeleteItemCommand_{0}"));
            // The transparent button spans both columns and is added after the stack, so it lies
            // over the icon and label and catches a tap anywhere on the red row.
            Grid.SetColumnSpan(deleteButton, 2);
            // The command comes from the named view's BindingContext, while the "." binding passes
            // the row's own item as the parameter.
            deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteItemCommand", source: this.FindByName<Element>("EstimatePricebookItemsViewRef")));
            deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

            grid.Children.Add(deleteButton);
            return grid;
        }

        /// <summary>
        /// The view's own Resources are checked first; if the key is not there, the application
        /// dictionary's indexer is used, which throws when the key is missing in both places.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

    private sealed partial class SpacerTemplate
    {
      internal object LoadDataTemplate ()
        {
         // The spacer is a BoxView with a fixed height of 150 units and no other content.
         return new global::Xamarin.Forms.BoxView
         {
           HeightRequest = 150
         };
        }
    }
    }
}
