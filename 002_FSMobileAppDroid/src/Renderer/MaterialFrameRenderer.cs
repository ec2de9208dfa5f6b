/*
 * Renders Materialcard frames with the RoundedCard drawable as background and an elevation of 3,
 * applied each time a new element is attached.
 */
using FSMobileApp.Droid.Renderer;
using FSMobileApp.Renderer;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Materialcard), typeof(MaterialFrameRenderer))]
namespace FSMobileApp.Droid.Renderer
{
    public class MaterialFrameRenderer : FrameRenderer
    {
        public MaterialFrameRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            // Skipped when the element is detached (NewElement null), so only a bound card is
            // restyled.
            if (e.NewElement != null)
            {
                ViewGroup.SetBackgroundResource(Resource.Drawable.RoundedCard);
                ViewGroup.Elevation = 3;
            }
        }
    }
}
