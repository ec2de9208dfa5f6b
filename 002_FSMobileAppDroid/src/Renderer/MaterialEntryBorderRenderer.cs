/*
 * Renders MaterialEntryBorder with a light-gray rectangle outline in place of the native
 * background. For numeric keyboards it picks the Android input type from the entry's Key: digits
 * only, digits with a decimal point, or signed digits. Any other Key, or a non-numeric keyboard,
 * keeps the input type the base renderer set.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using FSMobileApp.Droid.Renderer;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels.Base;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using XEntry = Xamarin.Forms.Entry;

[assembly: ExportRenderer(typeof(MaterialEntryBorder), typeof(MaterialEntryBorderRenderer))]
namespace FSMobileApp.Droid.Renderer
{
    public class MaterialEntryBorderRenderer : EntryRenderer
    {
        public MaterialEntryBorderRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<XEntry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                EditText editText = Control;
                ShapeDrawable shapeDrawable = new ShapeDrawable(new RectShape());
                shapeDrawable.Paint.Color = Xamarin.Forms.Color.LightGray.ToAndroid();
                shapeDrawable.Paint.SetStyle(Paint.Style.Stroke);
                editText.Background = shapeDrawable;

                // A direct cast, so the element is expected to be a MaterialEntryBorder; a null
                // element ends the method once the border is applied.
                var entry = (MaterialEntryBorder)Element;
                if (entry == null)
                {
                    return;
                }
                // Both a Numeric keyboard and a non-empty Key are needed, e.g. a Key set on a text
                // keyboard changes nothing.
                if (entry.Keyboard == Keyboard.Numeric && !string.IsNullOrEmpty(entry.Key))
                {
                    if (entry.Key.Equals(ConstantVariables.OnlyNumbers))
                    {
                        //TYPE_NUMBER_FLAG_DECIMAL: decimal number key pad.
                        //TYPE_CLASS_NUMBER: normal number key pad.
                        //TYPE_NUMBER_FLAG_SIGNED: signed number. If used with TYPE_NUMBER_FLAG_DECIMAL, we will have signed decimal number.

                        Control.InputType = InputTypes.ClassNumber;
                    }
                    else if (entry.Key.Equals(ConstantVariables.NumberWithDecimal))
                    {
                        // Adding the decimal flag allows 3.5 but not -3.
                        Control.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
                    }
                    else if (entry.Key.Equals(ConstantVariables.SignedNumberWithNoDecimal))
                    {
                        // Adding the signed flag allows -3 but not 3.5.
                        Control.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagSigned;
                    }
                }
            }
        }
    }
}
