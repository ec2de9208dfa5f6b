/*
 * Registers a renderer for every Forms Label that hides the native text view's vertical scroll bar
 * once the control exists; all other label rendering stays with the base renderer.
 */
using Android.Content;

using FSMobileApp.Droid.Renderer;
using FSMobileApp.ViewModels.Base;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using XLabel = Xamarin.Forms.Label;

[assembly: ExportRenderer(typeof(XLabel), typeof(CustomLabelRenderer))]
namespace FSMobileApp.Droid.Renderer
{
    public class CustomLabelRenderer : LabelRenderer
    {
        public CustomLabelRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<XLabel> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                Control.VerticalScrollBarEnabled = false;
                return;
            }
        }
    }
}
