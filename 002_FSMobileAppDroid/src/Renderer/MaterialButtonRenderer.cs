/*
 * Renders MaterialButton with an elevation of 10 and 10-pixel left and right padding. Both are set
 * when the button is created and set again before every draw and after every element property
 * change, so they stay in force through redraws and updates.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Views;

using FSMobileApp.Droid.Renderer;
using FSMobileApp.Renderer;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using ViewCompat = Android.Support.V4.View.ViewCompat;

[assembly: ExportRenderer(typeof(MaterialButton), typeof(MaterialButtonRenderer))]

namespace FSMobileApp.Droid.Renderer
{
    public class MaterialButtonRenderer : ButtonRenderer
    {
        private const float ELEVATION = 10f;

        public MaterialButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                MaterialButton button = (MaterialButton)Element;

                // An empty StateListAnimator replaces the default one, so pressing the button no
                // longer animates its elevation.
                Control.StateListAnimator = new StateListAnimator();
                Control.Elevation = ELEVATION;
                Control.SetPadding(10, 0, 10, 0);

                // Elevation is set on both the renderer view and the native button.
                ViewCompat.SetElevation(this, ELEVATION);
                ViewCompat.SetElevation(Control, ELEVATION);
            }
        }

        /// <summary>
        /// Setting these before each base draw restores them if they were changed since the last
        /// frame.
        /// </summary>
        public override void Draw(Canvas canvas)
        {
            Control.Elevation = ELEVATION;
            Control.SetPadding(10, 0, 10, 0);
            base.Draw(canvas);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            ViewCompat.SetElevation(this, ELEVATION);
            ViewCompat.SetElevation(Control, ELEVATION);
            Control.SetPadding(10, 0, 10, 0);
            // UpdateLayout then remeasures the button with the padding just reset.
            UpdateLayout();
        }
    }
}
