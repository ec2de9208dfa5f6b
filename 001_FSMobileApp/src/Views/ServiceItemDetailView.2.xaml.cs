using System.IO;
using System.Windows.Input;
using FFImageLoading.Forms;
using FSMobileApp.Common;
using FSMobileApp.Common.Interfaces.Platform_Interfaces;
using FSMobileApp.Common.Interfaces.Platform_Interfaces.Search;
using FSMobileApp.Constants;
using FSMobileApp.DataAccess.Service;
using FSMobileApp.Helpers;
using FSMobileApp.Helpers.Extentions;
using FSMobileApp.Interfaces;
using FSMobileApp.Models;
using FSMobileApp.Models.Enums;
using FSMobileApp.Models.Localization;
using FSMobileApp.Models.Redux.State;
using FSMobileApp.Views.Templates;
using Plugin.Media;
using Syncfusion.SfPdfViewer.XForms;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using FSMobileApp.Controls;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceItemDetailView : ContentView
    {
        /// <summary>
        /// The registered name must stay "ImageTapCommand", matching the field's Property suffix,
        /// so XAML bindings resolve it. The default is null, so a host that binds nothing supplies
        /// no command. Bindings without an explicit mode are two-way.
        /// </summary>
        public static readonly BindableProperty ImageTapCommandProperty = BindableProperty.Create("ImageTapCommand", typeof(ICommand), typeof(ServiceItemDetailView), null, BindingMode.TwoWay, null, null);
        public ICommand ImageTapCommand { get; set; }
    }
}
