namespace FSMobileApp.Views
{
  public partial class EstimatePricebookItemsView : global::Xamarin.Forms.ContentView
  {
    private sealed partial class bw
    {
      internal object LoadDataTemplate ()
        {
         // Builds a fresh BoxView per call, since a view can't have two parents.
         return new global::Xamarin.Forms.BoxView
         {
           HeightRequest = 150
         };
        }
    }
  }
}
