/*
 * Registers the AppCompat renderer for every Forms Picker and replaces the native field's default
 * background with a GradientDrawable.
 */
using Android.Content;
using Android.Graphics.Drawables;
using FSMobileApp.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(Picker), typeof(PickerRendererClass))]
namespace FSMobileApp.Droid.Renderer
{
    public class PickerRendererClass : PickerRenderer
    {
        public PickerRendererClass(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                var gd = new GradientDrawable();
                // The stroke is light gray with width 0 and no fill colour is set, so the new
                // background replaces the platform underline drawable.
                gd.SetStroke(0, global::Android.Graphics.Color.LightGray);
                Android.Support.V4.View.ViewCompat.SetBackground(Control, gd);
            }
        }
    }
}
