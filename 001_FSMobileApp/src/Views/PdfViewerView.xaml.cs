/*
 * Xamarin.Forms page whose constructor only loads the layout declared in its XAML.
 */
using Syncfusion.SfPdfViewer.XForms;

using Xamarin.Forms;

namespace FSMobileApp.Views
{
    public partial class PdfViewerView : ContentPage
    {
        public PdfViewerView()
        {
            InitializeComponent();
        }
    }
}
