/*
 * Registers a renderer for every Forms Editor that gives the native field a transparent background
 * and at most four lines. It also attaches a touch listener that keeps parent views from taking
 * the gesture while it is held. For MaterialEditor elements the cursor moves to the end when focus
 * arrives, and to the start on any property change while unfocused. IsDead, set on disposal, stops
 * the delayed focus work from touching a released control.
 */
using System.Threading.Tasks;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

using FSMobileApp.Droid.Renderer;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels.Base;

using Java.Interop;
using Java.Lang;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XEditor = Xamarin.Forms.Editor;

[assembly: ExportRenderer(typeof(XEditor), typeof(MaterialEditorRenderer))]
namespace FSMobileApp.Droid.Renderer
{
    public class MaterialEditorRenderer : EditorRenderer
    {
        /// <summary>
        /// True once Dispose(true) runs; checked after the focus delay so a disposed renderer
        /// leaves the cursor alone.
        /// </summary>
        public bool IsDead;
        public MaterialEditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<XEditor> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                MaterialEditor editor = Element as MaterialEditor;
                // Caps the visible height at four lines; longer text scrolls inside the field.
                Control.SetMaxLines(4);
                var gd = new GradientDrawable();
                gd.SetColor(global::Android.Graphics.Color.Transparent);
                Control.SetBackgroundDrawable(gd);

                var addMe = Control;
                // The editor, not its parent, then receives the gesture until the finger lifts.
                addMe.SetOnTouchListener(new DroidTouchListener());

                if (editor != null)
                {
                    // Only MaterialEditor elements get the cursor-to-end behaviour; plain Editors
                    // skip it.
                    editor.Focused += Editor_Focused;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            IsDead = disposing;
            base.Dispose(disposing);
        }

        private async void Editor_Focused(object sender, FocusEventArgs e)
        {
            // Yields once so the selection is set after the focus event has been handled.
            await Task.Delay(1);

            // To move the cursor to last when editor is focused.
            if (IsDead)
            {
                return;
            }

            (Control as EditText)?.SetSelection((Control?.Text?.Length).Value);

        }

        /// <summary>
        /// Runs on every property change, e.g. a Text update while the field is unfocused puts the
        /// cursor back at 0, so long text shows from its start.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // To move the cursor to start when editor is not focused.
            if (Control != null && !Control.IsFocused)
            {
                (Control as EditText).SetSelection(0);
            }
        }
        /// <summary>
        /// Places the named drawable on the side chosen by ImageAlignment; nothing is set when
        /// IsImageIcon is off, Image is empty, or the alignment matches no case.
        /// </summary>
        private void SetEditorImageIcon(MaterialEditor editor)
        {
            if (editor.IsImageIcon && !string.IsNullOrEmpty(editor.Image))
            {
                switch (editor.ImageAlignment)
                {
                    case ConstantVariables.ImageAlignment.Left:
                        Control.SetCompoundDrawablesWithIntrinsicBounds(GetDrawable(editor.Image, editor), null, null, null);
                        break;

                    case ConstantVariables.ImageAlignment.Right:
                        Control.SetCompoundDrawablesWithIntrinsicBounds(null, null, GetDrawable(editor.Image, editor), null);
                        break;

                    case ConstantVariables.ImageAlignment.Top:
                        Control.SetCompoundDrawablesWithIntrinsicBounds(null, GetDrawable(editor.Image, editor), null, null);
                        break;

                    case ConstantVariables.ImageAlignment.Bottom:
                        Control.SetCompoundDrawablesWithIntrinsicBounds(null, null, null, GetDrawable(editor.Image, editor));
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Looks the drawable up by resource name in this package and scales it to twice the
        /// requested size, e.g. ImageWidth 12 and ImageHeight 10 give a 24 by 20 bitmap; the
        /// resource must be a bitmap for the cast to succeed.
        /// </summary>
        private BitmapDrawable GetDrawable(string imageEntryImage, MaterialEditor editor)
        {
            var id = Resources.GetIdentifier(imageEntryImage, "drawable", Context.PackageName);
            var drawable = Android.Support.V4.Content.ContextCompat.GetDrawable(Context, id);
            var bitmap = ((BitmapDrawable)drawable).Bitmap;

            return new BitmapDrawable(Resources, Bitmap.CreateScaledBitmap(bitmap, editor.ImageWidth * 2, editor.ImageHeight * 2, true));
        }
    }

    /// <summary>
    /// Claims the gesture for the touched view: parents are told not to intercept while it lasts
    /// and are allowed again on release, and returning false leaves the view's own touch handling
    /// in place.
    /// </summary>
    public class DroidTouchListener : Object, global::Android.Views.View.IOnTouchListener
    {
        public bool OnTouch(global::Android.Views.View v, MotionEvent e)
        {
            v.Parent?.RequestDisallowInterceptTouchEvent(true);

            // The test matches any action with the low bit set, e.g. Up (1) and Cancel (3), but
            // not Move (2).
            if ((e.Action & MotionEventActions.Up) != 0 &&
                ((e.ActionMasked & MotionEventActions.Up) != 0))
            {
                v.Parent?.RequestDisallowInterceptTouchEvent(false);
            }

            return false;
        }
    }
}
