/*
 * Supplies the AppCompat navigation renderer for CustomNavigationView pages; the transition
 * override only defers to the base, so pushes and pops animate as in the standard navigation page.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android.AppCompat;
using NavigationPageRenderer = Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer;
using Android.Support.V4.App;
using FSMobileApp.Droid.Renderer;
using FSMobileApp.Renderer;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomNavigationView), typeof(CustomNavigationViewRenderer))]
namespace FSMobileApp.Droid.Renderer
{
    public class CustomNavigationViewRenderer : NavigationPageRenderer
    {
        public CustomNavigationViewRenderer(Context context) : base(context)
        {
        }
        /// <summary>
        /// isPush tells a push from a pop, so a transition set on the fragment transaction here
        /// could differ for each direction.
        /// </summary>
        protected override void SetupPageTransition(Android.Support.V4.App.FragmentTransaction transaction, bool isPush)
        {
            base.SetupPageTransition(transaction, isPush);
        }
    }
}
