/*
 * Code-behind for a tile view based on WorkOrderBaseView that hides the more button, sizes its
 * inner grid and comment popup to the space it is given, and closes the features popup on Done.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FSMobileApp.Views.Templates.Cells;
using Telerik.XamarinForms.Primitives;


namespace FSMobileApp.Views
{
    public partial class ServiceAgreementTileView : WorkOrderBaseView
    {
        public ServiceAgreementTileView()
        {
            InitializeComponent();
            MoreButton.IsVisible = false;
            // Done closes only FeatureBenfitsDetailPopup, not CommentDetailPopup.
            DoneBtn.Clicked += CloseButton_Clicked;
        }


        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            CommentDetailPopup.ChangeWidth = width;
            GridInnerLayout.WidthRequest = width;
            // The inner grid gets 90% of the height, so 600 units gives a request of 540.
            GridInnerLayout.HeightRequest = height * 0.9;
        }

        void CloseButton_Clicked(object sender, EventArgs e)
        {
            FeatureBenfitsDetailPopup.IsOpen = false;
        }
    }
}
