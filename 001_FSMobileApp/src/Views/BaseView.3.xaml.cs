using FSMobileApp.Common.UserDialog;
using Acr.UserDialogs;
using FSMobileApp.Helpers;
using FSMobileApp.Enums;
using FSMobileApp.Utilities;
using Matcha.BackgroundService;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using System;
namespace FSMobileApp.Views
{
	//---------------------------------------------------------
	//This is the view of the application page. It contains the application
	//masterpage that is inherited by all other view forms. To avoid rewriting
	//the menu property for all forms.
	//---------------------------------------------------------
	public partial class BaseView : ContentPage
	{
		public View MainContent { get; set; }

		public View NavBarContent { get; set; }

		public static readonly BindableProperty MainContentProperty =
			BindableProperty.Create(nameof(MainContent), typeof(View), typeof(BaseView), default(View), BindingMode.TwoWay);

		public static readonly BindableProperty NavBarContentProperty =
			BindableProperty.Create(nameof(NavBarContent), typeof(View), typeof(BaseView), default(View), BindingMode.TwoWay);

		/// <summary>
		/// OnRunValueChanged fires only when Run actually changes, so the default false never
		/// triggers it.
		/// </summary>
		public static readonly BindableProperty RunProperty = BindableProperty.Create("Run", typeof(Boolean), typeof(BaseView), false, BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(OnRunValueChanged));

		private object LoadBusyTemplate()
		{
			// Both presenters share the one star row, so the animation, added last, draws over the
			// busy content.
			Grid grid = new Grid();
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			ContentPresenter busyPresenter = new ContentPresenter();
			// TemplateBinding resolves only when this grid is a ControlTemplate root, and the name
			// must match a property on the templated parent.
			busyPresenter.SetBinding(ContentPresenter.ContentProperty, new TemplateBinding("BusyContent"));
			grid.Children.Add(busyPresenter);

			ContentPresenter animationPresenter = new ContentPresenter();
			animationPresenter.SetBinding(ContentPresenter.ContentProperty, new TemplateBinding("AnimationContent"));
			grid.Children.Add(animationPresenter);

			return grid;
		}
	}

}
