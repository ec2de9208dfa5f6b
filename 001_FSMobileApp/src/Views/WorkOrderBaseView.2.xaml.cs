using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [ContentProperty(nameof(WorkOrderBaseView.MainContent))]
    public partial class WorkOrderBaseView : ContentPage
    {
		public View MainContent { get; set; }
		public View NavBarContent { get; set; }

		public static readonly BindableProperty MainContentProperty = BindableProperty.Create(nameof(MainContent), typeof(View), typeof(BaseView)); // main content of work order page
		public static readonly BindableProperty NavBarContentProperty = BindableProperty.Create(nameof(NavBarContent), typeof(View), typeof(BaseView)); // nav bar
        /// <summary>
        /// The default is false, so OnRunValueChanged runs only once Run is set to a different
        /// value.
        /// </summary>
        public static readonly BindableProperty RunProperty =BindableProperty.Create("Run", typeof(bool), typeof(WorkOrderBaseView), false,propertyChanged: OnRunValueChanged);

		private static object CreateContentTemplate()
		{
			var templateGrid = new Grid();
			// Both presenters share this single star row, and the one added later draws on top, so
			// animation content layers over busy content.
			templateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			var busyContentPresenter = new ContentPresenter { AutomationId = "WorkOrderBaseView_BusyContent" };
			// The binding path must match a property name on the templated parent.
			busyContentPresenter.SetBinding(ContentPresenter.ContentProperty, new TemplateBinding("BusyContent"));
			templateGrid.Children.Add(busyContentPresenter);

			var animationContentPresenter = new ContentPresenter { AutomationId = "WorkOrderBaseView_AnimationContent" };
			animationContentPresenter.SetBinding(ContentPresenter.ContentProperty, new TemplateBinding("AnimationContent"));
			templateGrid.Children.Add(animationContentPresenter);

			return templateGrid;
		}
    }
}
