using System;
using FFImageLoading;
using FFImageLoading.Forms;
using FSMobileApp.ViewModels;
using FSMobileApp.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FSMobileApp.IServices;
using FSMobileApp.Renderer;
using FSMobileApp.Views.Templates;

using EvleLio;
using Telerik.XamarinForms.Input;
using Syncfusion.SfRichTextEditor.XForms;

namespace FSMobileApp.Views
{
    [XamlFilePath("Views/EstimatePresentationView.xaml")]
    public partial class EstimatePresentationView : WorkOrderBaseView
    {
        public EstimatePresentationView()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates MoreButton from the XAML.
            MoreButton.IsVisible = false;
        }

        private void StrokeCompleted(object sender, EventArgs e)
        {
            // The direct cast throws if this handler is wired to anything but a SignaturePadView.
            // A null BindingContext skips the call.
            var signaturePadView = (SignaturePad.Forms.SignaturePadView)sender;
            ((EstimatePresentationViewModel)BindingContext)?.StrokeComplete(signaturePadView);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // This runs on every size change, so the panels keep the current width.
            GridInnerLayoutConvert.WidthRequest = width;
            GridInnerLayoutMerge.WidthRequest = width;
        }
    }
}
