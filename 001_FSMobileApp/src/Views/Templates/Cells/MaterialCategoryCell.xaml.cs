/*
 * Code-behind for a Xamarin.Forms view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialCategoryCell : ContentView
    {
		public MaterialCategoryCell()
        {
            // Without this call, the XAML-declared content is never created.
            InitializeComponent();
        }
    }
}
