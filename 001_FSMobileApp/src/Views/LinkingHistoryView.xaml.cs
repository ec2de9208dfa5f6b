/*
 * Code-behind for the linking history page. The constructor hides the More button, hooks the Done
 * button to close the item detail popup, and builds rows for the approved list. Each row's
 * commands go to the page-level view model, not the row item. Going back calls RemoveDownloader on
 * the view model before the default back handling.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms;
using Acr.UserDialogs;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.Primitives;
using FSMobileApp.Views.Templates.Cells;
using FSMobileApp.Models;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkingHistoryView : WorkOrderBaseView
    {
        public LinkingHistoryView()
        {
            InitializeComponent();

            this.MoreButton.IsVisible = false;
            this.DoneBtn.Clicked += this.OnDonePopupClicked;

            // The factory runs once per created cell, so every row gets its own
            // EquipmentLinkedItemCell wrapped in a ViewCell.
            this.approvedListView.ItemTemplate = new DataTemplate(() => {
                var linkingHistoryCellTemp = new EquipmentLinkedItemCell
                {
                    StyleId = "LinkingHistoryCellTemp",
                    AutomationId = "LinkingHistoryView_EquipmentLinkedItemCell"
                };
                AutomationProperties.SetIsInAccessibleTree(linkingHistoryCellTemp, true);
                // Using EquipmentView as the binding source makes the commands resolve against
                // that element's BindingContext instead of the row's item, so every row shares the
                // same commands.
                linkingHistoryCellTemp.SetBinding(EquipmentLinkedItemCell.OpenPopUpCommandProperty, new Binding ("BindingContext.OpenPopUpCommand", source: EquipmentView));
                linkingHistoryCellTemp.SetBinding(EquipmentLinkedItemCell.SelectedActionCommandProperty, new Binding("BindingContext.SelectedActionCommand", source: EquipmentView));
                return new ViewCell { View = linkingHistoryCellTemp };
            });
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Runs on each size change, keeping the inner grid as wide as the page.
            this.GridInnerLayout.WidthRequest = width;
        }

        private void OnDonePopupClicked(object sender, System.EventArgs e)
        {
            // If the BindingContext is not a LinkingHistoryViewModel, the "as" cast yields null
            // and the handler does nothing.
            LinkingHistoryViewModel viewModel = this.BindingContext as LinkingHistoryViewModel;
            if (viewModel != null)
            {
                viewModel.ItemDetailPopup = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            LinkingHistoryViewModel viewModel = this.BindingContext as LinkingHistoryViewModel;
            if (viewModel != null)
            {
                viewModel.RemoveDownloader();
            }
            // Returns the base result unchanged, so default back navigation still applies after
            // the downloader is removed.
            return base.OnBackButtonPressed();
        }
    }
}
