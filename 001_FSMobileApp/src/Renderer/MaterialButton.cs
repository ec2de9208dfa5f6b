/*
 * Button with a bindable float Elevation that defaults to 4; the value is only stored here, since
 * no code in this class reads it.
 */
using Xamarin.Forms;

namespace FSMobileApp.Renderer
{
    public class MaterialButton : Button
    {
        public static BindableProperty ElevationProperty = BindableProperty.Create(nameof(Elevation), typeof(float), typeof(MaterialButton), 4f);

        public float Elevation
        {
            get { return (float)GetValue(ElevationProperty); }
            set { SetValue(ElevationProperty, value); }
        }

        public MaterialButton()
        {
        }
    }
}
