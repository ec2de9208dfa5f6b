/*
 * WebView subclass with no added members, serving only as a distinct type.
 */
using Xamarin.Forms;

namespace FSMobileApp.Renderer
{
    public class CustomWKWebView : WebView
    {
        public CustomWKWebView()
        {
           
        }
    }
}
