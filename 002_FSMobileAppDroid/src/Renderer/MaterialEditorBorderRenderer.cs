/*
 * Renders MaterialEditorBorder by replacing the native edit text background with a light-gray
 * rectangle outline, so the editor shows a thin box border instead of the platform background.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Widget;

using FSMobileApp.Droid.Renderer;
using FSMobileApp.Renderer;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using XEditor = Xamarin.Forms.Editor;

[assembly: ExportRenderer(typeof(MaterialEditorBorder), typeof(MaterialEditorBorderRenderer))]
namespace FSMobileApp.Droid.Renderer
{
    public class MaterialEditorBorderRenderer : EditorRenderer
    {
        public MaterialEditorBorderRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<XEditor> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                EditText editText = Control;
                // Stroke style draws only the rectangle's edge; the shape fills the control's
                // bounds, so the border follows its size.
                ShapeDrawable shapeDrawable = new ShapeDrawable(new RectShape());
                shapeDrawable.Paint.Color = Xamarin.Forms.Color.LightGray.ToAndroid();
                shapeDrawable.Paint.SetStyle(Paint.Style.Stroke);
                editText.Background = shapeDrawable;
            }
        }
    }
}
