using FSMobileApp.Models;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels;
using FSMobileApp.Views.Common;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using FSMobileApp.Models.Ticket;
using System.Linq;
using FSMobileApp.Common;
using Plugin.Permissions.Abstractions;
using Telerik.XamarinForms.DataControls;
using System.Threading.Tasks;

namespace FSMobileApp.Views
{
    public partial class SubCategorySelectorView : BaseView
    {
        int PageSize = 10;
        int SkipItems;

        public SubCategorySelectorView()
        {
            InitializeComponent();
            // Unsubscribing first keeps this view to one handler for the message, so a single
            // message clears the search only once.
            MessagingCenter.Unsubscribe<SubCategorySelectorViewModel, bool>(this, "ClearSearchText");

            MessagingCenter.Subscribe<SubCategorySelectorViewModel, bool>(this, "ClearSearchText", (sender, arg) =>
            {
                var viewModel = BindingContext as SubCategorySelectorViewModel;
                if (viewModel != null)
                {
                    searchEntry.Text = "";
                    // Clearing the source first makes the list rebind even when the same
                    // collection is assigned again.
                    ItemsListview.ItemsSource = null;
                    ItemsListview.ItemsSource = viewModel.SyncedLocationList;
                }
            });
            ItemsListview.ItemSelected -= ItemsListview_ItemSelected;
            ItemsListview.ItemSelected += ItemsListview_ItemSelected;
        }

        private void Button_Clicked(object sender, System.EventArgs e)
        {
            var viewModel = BindingContext as SubCategorySelectorViewModel;
            if (viewModel != null)
            {
                var senderButtonText = ((Button)sender).Text;
                // Tabs are matched by button text. Text that matches no tab leaves SelectedIndex
                // unchanged.
                if (senderButtonText == string.Format("{0}{1}", "All", ""))
                {
                    viewModel.SelectedIndex = 0;
                }
                else if (senderButtonText == string.Format("{0}{1}", "Selected Items", ""))
                {
                    viewModel.SelectedIndex = 1;
                }
                else if (senderButtonText == string.Format("{0}{1}", "Frequently Used Items", ""))
                {
                    viewModel.SelectedIndex = 2;
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The inner grids track the page width on every resize, including rotation.
            GridInnerLayoutFilter.WidthRequest = width;
            GridInnerLayoutSycnedLoc.WidthRequest = width;
        }


        void ItemsListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // SelectedItem is reset to null after every pick so tapping the same row again fires
            // the event. That reset fires the event again with null, which this check ignores.
            if (e.SelectedItem != null)
            {
                var syncedLocation = e.SelectedItem;

                if (this.BindingContext is SubCategorySelectorViewModel)
                {
                    (this.BindingContext as SubCategorySelectorViewModel).SyncedLocationSelected(syncedLocation);
                }
            }
            ((ListView)sender).SelectedItem = null;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var viewModel = BindingContext as SubCategorySelectorViewModel;
            if (viewModel != null)
            {
                if(!string.IsNullOrEmpty(e?.NewTextValue))
                {
                    ClearTextBtn.IsVisible = true;
                    ItemsListview.ItemsSource = null;
                    // A case-insensitive substring match on Name, so "main" finds "Main Store".
                    // The query is deferred and runs each time the list enumerates it.
                    ItemsListview.ItemsSource = viewModel.SyncedLocationList?.Where(x =>
                        x.Name.ToUpper().Contains(e?.NewTextValue?.ToUpper()));
                }
                else
                {
                    ClearTextBtn.IsVisible = false;
                    ItemsListview.ItemsSource = null;
                    ItemsListview.ItemsSource = viewModel.SyncedLocationList;
                }
            }
        }
        protected override bool OnBackButtonPressed()
        {
            BackToWorkOrder();
            // Returning true stops the default back navigation. BackToWorkOrder decides where to
            // go and is not awaited.
            return true;
        }

        public async Task BackToWorkOrder()
        {
            var context = this.BindingContext as SubCategorySelectorViewModel;
            if (context != null)
            {
                // While ShowSave is set, back cancels the edit instead of leaving the page.
                if (context.ShowSave)
                {
                    context.CancelEditing();
                }
                else
                {
                    context.BackPressed();
                }
            }
        }
    }
}
