/*
 * Registers a renderer for every Forms Button that turns off the native button's vertical scroll
 * bar and leaves the rest of the rendering to the base.
 */
using Android.Content;

using FSMobileApp.Droid.Renderer;
using FSMobileApp.ViewModels.Base;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using XButton = Xamarin.Forms.Button;

[assembly: ExportRenderer(typeof(XButton), typeof(CustomButtonRenderer))]
namespace FSMobileApp.Droid.Renderer
{
    public class CustomButtonRenderer : ButtonRenderer
    {
        public CustomButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<XButton> e)
        {
            base.OnElementChanged(e);

            // Control stays null until the base call creates the native view, so the setting waits
            // for it.
            if (Control != null)
            {
                Control.VerticalScrollBarEnabled = false;
                return;
            }
        }
    }
}
