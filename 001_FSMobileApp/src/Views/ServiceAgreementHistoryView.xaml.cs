using System;
using System.Collections.Generic;
using FSMobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    /// <summary>
    /// Purpose		:	Service Agreement TXN List View
    /// </summary>
    public partial class ServiceAgreementHistoryView : WorkOrderBaseView
    {
        public ServiceAgreementHistoryView()
        {
            InitializeComponent();
            MoreButton.IsVisible = false;
            DoneBtn.Clicked += OnDonePopupClicked;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Pins the inner grid to the page's allocated width so it spans the full screen;
            // reruns on each size change, such as rotation.
            GridInnerLayout.WidthRequest = width;
        }

        private void OnDonePopupClicked(object sender, EventArgs e)
        {
            // With no matching view model bound, Done does nothing.
            ServiceAgreementHistoryViewModel viewModel = BindingContext as ServiceAgreementHistoryViewModel;
            if (viewModel != null)
            {
                viewModel.ItemDetailPopup = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            ServiceAgreementHistoryViewModel viewModel = BindingContext as ServiceAgreementHistoryViewModel;
            if (viewModel != null)
            {
                // Stops this screen's pending downloads before leaving.
                viewModel.RemoveDownloader();
            }

            return base.OnBackButtonPressed();
        }
    }
}
