/*
 * Code-behind for a work order details page that runs swipe-to-delete on a Telerik RadListView of
 * ticket items, closes a note popup, hands the hardware back button to the view model and
 * broadcasts appearing and disappearing messages. The three swipe handlers share two fields.
 * ItemSwipeStarting resets the flag and sizes the reveal from the page width. Handle_ItemSwiping
 * sets the flag and then deletes, snaps back or narrows the reveal. Handle_ItemSwipeCompleted
 * closes the swipe only when no swiping was reported. Item, delete and spacer templates are built
 * in code, and resources are looked up on the page first, then on the application.
 */
using System;
using System.Threading.Tasks;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;
using FSMobileApp.Models.Ticket;
using Telerik.XamarinForms.DataControls.ListView;
using FSMobileApp.Views.Templates.Cells;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkOrderDetailsView : WorkOrderBaseView
    {
        private const int MAX_LINE = 3;
        /// <summary>
        /// Pixel distance recomputed at every swipe start. A left swipe reaching its negative value
        /// deletes the item.
        /// </summary>
        private int SwipeMaxOffset;
        /// <summary>
        /// Cleared at swipe start and set by Handle_ItemSwiping, so the completion handler can tell
        /// whether any swipe movement was reported.
        /// </summary>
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

            // If no Swiping event arrived between start and completion, the row is closed without
            // committing the swipe.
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

            // Example: with a page width of 400 and a factor of 0.5, SwipeMaxOffset is 200, so an
            // offset of -200 or less deletes. A null BindingContext skips the call, while a
            // context of another type makes the cast throw.
            if (e.Offset <= -SwipeMaxOffset)
            {
                ((WorkOrderDetailsViewModel)BindingContext)?.DeleteItem(ticketItem);
            }
            else
            {
                // A zero or rightward offset closes the row.
                if (e.Offset >= 0)
                {
                    itemList.EndItemSwipe(false);
                }
                else
                {
                    // A partial left swipe shrinks the right reveal from the maximum set at start
                    // to the minimum width.
                    itemList.SwipeOffset = new Thickness(0, 0, ConstantVariables.SwipeMinOffset, 0);
                }
            }
        }

        void ItemSwipeStarting(object sender, ItemSwipeStartingEventArgs e)
        {
            itemSwipeCalled = false;
            // A null page or width makes the product null, and Convert.ToInt32 then yields 0.
            // Otherwise the value is rounded to the nearest integer.
            SwipeMaxOffset = Convert.ToInt32(Application.Current?.MainPage?.Width * ConstantVariables.SwipeOffsetFactor);
            (sender as Telerik.XamarinForms.DataControls.RadListView).SwipeOffset = new Thickness(0, 0, SwipeMaxOffset, 0);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Any open swipe is closed on resize, because its offsets were computed from the old
            // width.
            WorkOrderItemList?.EndItemSwipe(false);

            // The popups and the inner grid track the newly allocated width.
            DeletePopupContainer.ChangeWidth = width;
            LongTextPopup.ChangeWidth = width;
            this.GridInnerLayout.WidthRequest = width;
        }

        protected override bool OnBackButtonPressed()
        {
            // The task is not awaited. Returning true suppresses default back navigation, leaving
            // the view model to navigate.
            BackToWorkOrder();
            return true;
        }

        public async Task BackToWorkOrder()
        {
            var viewModel = this.BindingContext as WorkOrderDetailsViewModel;

            if (viewModel != null) await viewModel.BackToHomePressed();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            // The direct cast throws if BindingContext is another type. When it is null, no
            // message is sent.
            WorkOrderDetailsViewModel viewModel = (WorkOrderDetailsViewModel)BindingContext;

            if (viewModel != null)
            {
                // Subscribers receive this view as the sender under the appearing key.
                MessagingCenter.Send(this, MessageKeys.WorkOrderDetailOnAppearingNotification);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            WorkOrderDetailsViewModel viewModel = (WorkOrderDetailsViewModel)BindingContext;

            if (viewModel != null)
            {
                MessagingCenter.Send(this, MessageKeys.WorkOrderDetailOnDisappearedNotification);
            }
        }

        private DataTemplate CreateWorkOrderItemsTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemsCell = new WorkOrderItemsCell
                {
                    AutomationId = "WorkOrderDetailsView_ItemsList_WorkOrderItemsCell"
                };
                AutomationProperties.SetIsInAccessibleTree(itemsCell, true);

                // Binding through the named element's BindingContext resolves the commands on the
                // page view model instead of the row item.
                var workOrderDetail = this.FindByName<Element>("WorkOrderDetail");
                itemsCell.SetBinding(WorkOrderItemsCell.ItemTapCommandProperty,
                    new Binding("BindingContext.ItemDetailCommand", source: workOrderDetail));
                itemsCell.SetBinding(WorkOrderItemsCell.OpenNoteCommandProperty,
                    new Binding("BindingContext.OpenNoteCommand", source: workOrderDetail));

                return new ListViewTemplateCell { View = itemsCell };
            });
        }

        private DataTemplate CreateDeleteItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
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
                    FontSize = (double)FindResource("MaterialIconSize"),
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(5, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)FindResource("WhiteColor"),
                    FontFamily = (string)FindResource("MaterialIcon")
                };
                // Per-row AutomationIds come from LineCounter; for example, LineCounter 3 gives
                // "WorkOrderDetailsView_Item_Delete_3".
                deleteIcon.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: "WorkOrderDetailsView_Item_Delete_{0}"));
                Grid.SetColumn(deleteIcon, 0);
                deleteStack.Children.Add(deleteIcon);

                var deleteLabel = new Label
                {
                    Style = (Style)FindResource("DeleteLabelStyle")
                };
                deleteLabel.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: "WorkOrderDetailsView_Item_DeleteLabel_{0}"));
                deleteStack.Children.Add(deleteLabel);

                grid.Children.Add(deleteStack);

                // This transparent, textless button spans both columns, so a tap anywhere on the
                // red area triggers the delete.
                var deleteButton = new Button
                {
                    BackgroundColor = Color.Transparent,
                    Text = "",
                    Visual = VisualMarker.Default
                };
                deleteButton.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: "WorkOrderDetailsView_Item_DeleteItemCommand_{0}"));
                Grid.SetColumnSpan(deleteButton, 2);
                deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteItemCommand", source: WorkOrderDetail));
                // The row's own item is passed as the command parameter.
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                grid.Children.Add(deleteButton);

                return grid;
            });
        }

        /// <summary>
        /// The page dictionary wins over the application dictionary. A key missing from both makes
        /// the application indexer throw, and a value of the wrong type makes the template casts
        /// throw.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Each read creates a new template that produces a 150-unit-high empty box.
        /// </summary>
        private DataTemplate SpacerTemplate => new DataTemplate(() => new BoxView
        {
            HeightRequest = 150d
        });
    }
}
