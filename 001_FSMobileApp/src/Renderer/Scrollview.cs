/*
 * ScrollView subclass with no added members; its name differs from the base only in letter case.
 */
using Xamarin.Forms;

namespace FSMobileApp.Renderer
{
    public class Scrollview : ScrollView
    {
        public Scrollview()
        {
        }
    }
}
