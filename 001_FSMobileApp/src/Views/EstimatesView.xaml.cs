namespace FSMobileApp.Views
{
    public partial class EstimatesView : WorkOrderBaseView
	{
		public EstimatesView ()
		{
			InitializeComponent ();
            // Estimates have no extra actions, so hide the shared More button.
            MoreButton.IsVisible = false;
        }
    }
}
