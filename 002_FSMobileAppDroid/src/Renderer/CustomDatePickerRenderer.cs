/*
 * Registers a renderer for every Forms DatePicker that, on first attach, removes the native
 * field's background, margins and padding, hides its vertical scroll bar and centres its text
 * vertically.
 */
using Android.Content;
using Android.Views;

using FSMobileApp.Droid.Renderer;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(DatePicker), typeof(CustomDatePickerRenderer))]
namespace FSMobileApp.Droid.Renderer
{
    public class CustomDatePickerRenderer : DatePickerRenderer
    {
        public CustomDatePickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement == null)
            {
                this.Control.Background = null;
                // Copying the control's own layout params keeps its size while the margins are
                // zeroed; one params object is then shared by the renderer and the control.
                var layoutParams = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                layoutParams.SetMargins(0, 0, 0, 0);
                this.LayoutParameters = layoutParams;
                Control.LayoutParameters = layoutParams;
                Control.SetPadding(0, 0, 0, 0);
                this.SetPadding(0, 0, 0, 0);
                Control.VerticalScrollBarEnabled = false;
                Control.Gravity = GravityFlags.CenterVertical;
            }
        }
    }
}
