/*
 * Another WebView subclass with no members, distinct from CustomWKWebView only by type.
 */
using Xamarin.Forms;

namespace FSMobileApp.Renderer
{
    public class CustomWebView : WebView
    {
        public CustomWebView()
        {
        }
    }
}
