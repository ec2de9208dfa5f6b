/*
 * Registers a renderer for every Forms WebView that configures the native web view whenever it is
 * bound to an element. Scripts, file access, zoom and automatic image loading are turned on,
 * cross-origin reads from file URLs are turned off, a layer type is picked by API level, and
 * history is cleared.
 */
using Android.Content;

using FSMobileApp.Droid.Renderer;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using XWebView = Xamarin.Forms.WebView;

[assembly: ExportRenderer(typeof(XWebView), typeof(CustomWebViewRenderer))]
namespace FSMobileApp.Droid.Renderer
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        public CustomWebViewRenderer(Context context) : base(context)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<XWebView> e)
        {
            base.OnElementChanged(e);

            if (Control != null && e.NewElement != null)
            {
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.AllowFileAccess = true;
                // File pages may load, but script in a file URL may not read other file URLs or
                // content from any other origin.
                Control.Settings.AllowFileAccessFromFileURLs = false;
                Control.Settings.AllowUniversalAccessFromFileURLs = false;
                Control.Settings.BuiltInZoomControls = true;
                Control.Settings.LoadsImagesAutomatically = true;
                // API 19 and above get a hardware layer; API 18 and below take the software
                // branch.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 19)
                {
                    // chromium, enable hardware acceleration
                    Control.SetLayerType(Android.Views.LayerType.Hardware, null);
                }
                else
                {
                    Control.SetLayerType(Android.Views.LayerType.Software, null);
                }

                // Clearing history on each bind means back navigation starts from the newly bound
                // element's content.
                Control.ClearHistory();
            }
        }
    }
}
