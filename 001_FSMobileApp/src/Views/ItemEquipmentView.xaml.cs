/*
 * Code-behind for a XAML content view; its constructor only builds the compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ItemEquipmentView : ContentView
	{
		public ItemEquipmentView ()
		{
			// Must run first, since named XAML elements stay null until it does.
			InitializeComponent ();
		}
	}
}
