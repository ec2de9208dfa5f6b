namespace FSMobileApp.Views
{
public partial class ImageCaptureView : global::Xamarin.Forms.ContentPage
{
public ImageCaptureView()
{
    InitializeComponent();
}

protected override bool OnBackButtonPressed()
{
    global::Xamarin.Forms.MessagingCenter.Send(this, "FullSensorOrientation", string.Empty);
    return base.OnBackButtonPressed();
}

protected override void OnAppearing()
{
    global::Xamarin.Forms.MessagingCenter.Send(this, "ReInitializeCamera", false);
    base.OnAppearing();
}

protected override void OnDisappearing()
{
    global::Xamarin.Forms.MessagingCenter.Send(this, "ReInitializeCamera", true);
    base.OnDisappearing();
}
}
}
