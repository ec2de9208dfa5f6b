/*
 * Registers a renderer for every Forms Editor that strips the native edit text of its background
 * drawable, margins and padding and hides its vertical scroll bar, so the text sits flush inside
 * the Editor's Forms bounds.
 */
using System;

using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;

using FSMobileApp.Droid.Renderer;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using XEditor = Xamarin.Forms.Editor;

[assembly: ExportRenderer(typeof(XEditor), typeof(BorderlessEditorRenderer))]
namespace FSMobileApp.Droid.Renderer
{
    public class BorderlessEditorRenderer : EditorRenderer
    {
        [Obsolete]
        public BorderlessEditorRenderer()
        {
        }

        public static void Init()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<XEditor> e)
        {
            base.OnElementChanged(e);

            // Styling runs only when there is no previous element, so it is applied on first
            // attach and not again when the renderer is re-bound.
            if (e.OldElement == null)
            {
                this.Control.Background = null;
                // The margin params are copied from the control's current layout params so its
                // width and height survive; the same object is then given to both the renderer and
                // the control.
                var layoutParams = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                layoutParams.SetMargins(0, 0, 0, 0);
                this.LayoutParameters = layoutParams;
                Control.LayoutParameters = layoutParams;
                Control.SetPadding(0, 0, 0, 0);
                this.SetPadding(0, 0, 0, 0);
                Control.VerticalScrollBarEnabled = false;
            }
        }
    }
}
