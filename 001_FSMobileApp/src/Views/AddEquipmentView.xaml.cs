using FSMobileApp.Helpers;
using FSMobileApp.Models.Enums;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels;
using System;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace FSMobileApp.Views
{
    public partial class AddEquipmentView : WorkOrderBaseView
    {
        public AddEquipmentView()
        {
            InitializeComponent();
            MoreButton.IsVisible = false;
            // Unsubscribing first keeps this instance to a single ClearSearchText handler.
            MessagingCenter.Unsubscribe<AddEquipmentViewModel, bool>(this, "ClearSearchText");
            MessagingCenter.Subscribe<AddEquipmentViewModel, bool>(this, "ClearSearchText", (sender, arg) =>
            {
                if (BindingContext is AddEquipmentViewModel viewModel)
                {
                    // Clearing ItemsSource first makes the list rebind even when
                    // WarrantyCategories is the same collection instance.
                    ItemsListview.ItemsSource = null;
                    ItemsListview.ItemsSource = viewModel.WarrantyCategories;
                }
            }, null);
            ItemsListview.ItemSelected -= ItemsListview_ItemSelected;
            ItemsListview.ItemSelected += ItemsListview_ItemSelected;
        }

        /// <summary>
        /// The selection is always reset afterwards, so tapping the same category again raises
        /// ItemSelected.
        /// </summary>
        void ItemsListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var category = e.SelectedItem as WarrantyType;
                if (BindingContext is AddEquipmentViewModel viewModel)
                {
                    viewModel.SelectWarranty(category);
                }
            }
            ((ListView)sender).SelectedItem = null;
        }


        void DateSelected(object sender, DateChangedEventArgs e)
        {
        }


        /// <summary>
        /// Returning true suppresses the default back action, so the equipment list is shown
        /// instead of the app closing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            BackToEquipmentsPage();
            return true;
        }

        public async Task BackToEquipmentsPage()
        {
            if (BindingContext is AddEquipmentViewModel viewModel)
            {
                await viewModel.BackToEquipmentsView();
            }
        }
    }
}
