/*
 * Frame with a bindable ShadowColor that defaults to gray; nothing in this class applies the
 * color, so any shadow drawing depends on code that reads the property.
 */
using Xamarin.Forms;

namespace FSMobileApp.Renderer
{
    public class MaterialFrame : Frame
    {
        public static BindableProperty ShadowColorProperty = BindableProperty.Create(
            nameof(ShadowColor), typeof(Color), typeof(MaterialFrame), Color.Gray);
        public Color ShadowColor
        {
            get { return (Color)GetValue(ShadowColorProperty); }
            set { SetValue(ShadowColorProperty, value); }
        }
        public MaterialFrame()
        {
        }
    }
}
