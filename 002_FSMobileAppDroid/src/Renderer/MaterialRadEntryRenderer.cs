/*
 * Extends the Telerik RadEntry renderer so that an entry whose keyboard is the app resource
 * NoCapitalizationKeyboard gets a plain text input type without capitalisation or suggestions.
 */
using Android.Content;
using Android.Text;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.InputRenderer.Android;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace FSMobileApp.Droid.Renderer
{
    public class MaterialRadEntryRenderer : Telerik.XamarinForms.InputRenderer.Android.EntryRenderer
    {
        public MaterialRadEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<RadEntry> e)
        {
            base.OnElementChanged(e);

            if (Element != null)
            {
                // The keyboard is read from application resources on every element change; a null
                // resource value ends the method.
                var customKeyboard = (Xamarin.Forms.Keyboard)Application.Current.Resources["NoCapitalizationKeyboard"];
                if (customKeyboard == null)
                {
                    return;
                }

                // Compared by reference, so only an element using that exact Keyboard instance is
                // changed.
                if (Element.Keyboard == customKeyboard)
                {
                    // Visible-password variation stops auto-capitalisation and suggestions on this
                    // entry without masking the text.
                    Control.InputType = InputTypes.ClassText | InputTypes.TextVariationVisiblePassword;
                }
            }
        }
    }
}
