using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Multilingual = Plugin.Multilingual;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialRequiredItemDetailsView : ContentView
    {
        public ICommand ImageTapCommand { get; set; }
        /// <summary>
        /// Bindings target this registered property; its default is null until a command is bound.
        /// </summary>
        public static readonly BindableProperty ImageTapCommandProperty =
        BindableProperty.Create("ImageTapCommand", typeof(ICommand), typeof(MaterialRequiredItemDetailsView), default(ICommand));

        public MaterialRequiredItemDetailsView()
        {
            // Builds the children from compiled XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
