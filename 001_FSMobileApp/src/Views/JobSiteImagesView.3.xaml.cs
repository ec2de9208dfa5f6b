using FFImageLoading.Forms;
using FSMobileApp.Extension;
using FSMobileApp.Extensions;
using FSMobileApp.Helpers;
using FSMobileApp.Helpers.Interface;
using FSMobileApp.Managers;
using FSMobileApp.Models;
using FSMobileApp.Resources;
using FSMobileApp.ViewModels;
using Plugin.Permissions.Abstractions;
using Syncfusion.SfRichTextEditor.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static FSMobileApp.Models.Constants;

namespace FSMobileApp.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobSiteImagesView : WorkOrderBaseView {
        public JobSiteImagesView() {
            // Builds the controls declared in the XAML; named fields such as jobsiteImagesListView
            // stay null until this call returns.
            InitializeComponent();
        }
    }
}
