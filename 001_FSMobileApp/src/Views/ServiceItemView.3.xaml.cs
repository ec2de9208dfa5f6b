namespace FSMobileApp.Views
{
    using FSMobileApp.Views.Templates;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class ServiceItemView : BaseView
    {
        private void __InitComponentRuntime()
        {
            // Load the layout first, because the named elements below only exist after it and
            // would not be found earlier.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ServiceItemView));
            // Each name must match an x:Name in the layout exactly, spelling included; a name not
            // found leaves its field null.
            ServiceItemParentView = this.FindByName<global::FSMobileApp.Views.BaseView>("ServiceItemParentView");
            LongTextPopup = this.FindByName<global::FSMobileApp.Views.Templates.LongTextEditor>("LongTextPopup");
            PickerOverlay = this.FindByName<global::Xamarin.Forms.BoxView>("PickerOverlay");
            PickerDailog = this.FindByName<global::Xamarin.Forms.Grid>("PickerDailog");
            PickerOverlayClose = this.FindByName<global::Xamarin.Forms.BoxView>("PickerOverlayClose");
            PickerContainer = this.FindByName<global::Xamarin.Forms.Frame>("PickerContainer");
            AgreementContent = this.FindByName<global::Xamarin.Forms.Grid>("AgreementContent");
            AgreementDetail = this.FindByName<global::FSMobileApp.Views.Templates.AgreementDetailPopup>("AgreementDetail");
        }
    }
}
