/*
 * A bare View that carries one bindable Camera option, defaulting to CameraOptions.Rear; nothing
 * in this class draws a preview.
 */
using Xamarin.Forms;

namespace FSMobileApp.Renderer.CameraView
{
    public class CameraView : View
    {
        public static readonly BindableProperty CameraProperty =
            BindableProperty.Create("Camera",
                typeof(CameraOptions),
                typeof(CameraView),
                CameraOptions.Rear);

        public CameraOptions Camera
        {
            get { return (CameraOptions)GetValue(CameraProperty); }
            set { SetValue(CameraProperty, value); }
        }
    }
}
