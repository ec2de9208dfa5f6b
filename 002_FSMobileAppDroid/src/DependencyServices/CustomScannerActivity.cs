/*
 * Hosts the barcode camera screen started by the scanner dependency service. OnCreate builds the
 * view, sizes the viewfinder frame and green overlay to the orientation, selects the back camera
 * and wires the flashlight and cancel buttons. Last, it hands the view to a CaptureManager that
 * reads scan options from the launching Intent and starts decoding. The lifecycle overrides
 * forward to that CaptureManager, and configuration changes re-run the orientation-dependent
 * sizing.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Hardware;
using Android.OS;
using Android.Support.V4.Content;
using Android.Widget;
using FSMobileApp.Droid.DependencyServices;
using Java.Lang;
using System;
using Com.Journeyapps.Barcodescanner;
using Com.Journeyapps.Barcodescanner.Camera;
using EvleLio.Utils;
using Java.Util;
using Plugin.Media.Abstractions;
using Plugin.Media;
using FFImageLoading.Forms.Platform;
using Android.Support.V4.App;
using EvleLio.Models;
using Android.Hardware.Camera2;
using Android.Graphics.Drawables;

namespace FSMobileApp.Droid.DependencyServices
{
    [Activity(Label = "Privelor Fenrinex", Theme = "@style/splashscreen")]
    public class CustomScannerActivity : Activity, DecoratedBarcodeView.ITorchListener
    {
        public const int CUSTOMIZED_REQUEST_CODE = 0x0001;

        private CaptureManager capture;
        private DecoratedBarcodeView barcodeScannerView;
        private ImageButton switchFlashlightButton;
        private Button cancelButton;
        private ImageButton cameraButton;
        private ViewfinderView viewfinderView;
        private TextView txtViewBottomText;
        private RelativeLayout greenOverlay;
        /// <summary>
        /// Starts false to match a torch that is off, and is flipped after each on or off call in
        /// the flashlight handler.
        /// </summary>
        private bool torchOn = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.Hide();
            SetContentView(Resource.Layout.zxing_capture);

            barcodeScannerView = (DecoratedBarcodeView)FindViewById(Resource.Id.zxing_barcode_scanner);
            barcodeScannerView.SetTorchListener(this);
            greenOverlay = (RelativeLayout)FindViewById(Resource.Id.green_overlay);

            // Must run after greenOverlay is found, since it writes that view's layout parameters.
            setOverlayFrame(Resources.Configuration);

            

            // The settings object is changed below and assigned back before Resume, so the back
            // camera is in place when the preview starts.
            CameraSettings cameraSetting = barcodeScannerView.BarcodeView.CameraSettings;

            switchFlashlightButton = (ImageButton)FindViewById(Resource.Id.zxing_tv_switch_flashlight);
            cancelButton = (Button)FindViewById(Resource.Id.zxing_tv_cancel);
            cameraButton = (ImageButton)FindViewById(Resource.Id.zxing_tv_switch_camera);


            // Only the back camera is used, so the switch-camera button is hidden.
            cameraButton.Visibility = Android.Views.ViewStates.Gone;


            viewfinderView = (ViewfinderView)FindViewById(Resource.Id.zxing_viewfinder_view);
            txtViewBottomText = (TextView) FindViewById(Resource.Id.zxing_barcode_status);
            txtViewBottomText.Text = AppResources.ScanAutomatically;

            setTextViewMargin(Resources.Configuration);



            cameraSetting.RequestedCameraId = Convert.ToInt32(CameraFacing.Back);


            switchFlashlightButton.Visibility = Android.Views.ViewStates.Visible;
            barcodeScannerView.BarcodeView.CameraSettings = cameraSetting;
            barcodeScannerView.Resume();




            switchFlashlightButton.Click += delegate
            {
                // Devices without a flash feature get a warning dialog, and torchOn stays
                // unchanged.
                if (!hasFlash())
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    AlertDialog dialog = alert.Create();
                    dialog.SetTitle(AppResources.DialogTitleWarning);
                    dialog.SetMessage(AppResources.CameraFlash);
                    dialog.SetButton(AppResources.OkButtonTitle, (object sender, DialogClickEventArgs e) =>
                    {
                        return;
                    });
                    dialog.Show();
                    return;
                }

                if (!torchOn)
                {
                    barcodeScannerView.SetTorchOn();
                }
                else
                {
                    barcodeScannerView.SetTorchOff();
                }

                torchOn = !torchOn;
            };


            cancelButton.Click += delegate
            {
                OnBackPressed();
            };


            // Created last so it wraps the fully configured view; InitializeFromIntent applies the
            // options carried by the launching Intent and any saved state, and Decode starts
            // scanning.
            capture = new CaptureManager(this, barcodeScannerView);
            capture.InitializeFromIntent(Intent, savedInstanceState);
            capture.Decode();


        }

        protected override void OnResume()
        {
            base.OnResume();
            // capture is assigned only at the end of OnCreate, so these checks cover callbacks
            // that arrive while it is still null.
            if (capture != null)
            {
                capture.OnResume();
            }


        }

        protected override void OnPause()
        {
            base.OnPause();
            if (capture != null)
            {
                capture.OnPause();
            }
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (capture != null)
            {
                capture.OnDestroy();
            }
        }


        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            if (capture != null)
            {
                capture.OnSaveInstanceState(outState);
            }
        }

        bool hasFlash()
        {
            // Asks the package manager whether the device reports a camera flash at all, not
            // whether the current camera has one.
            return ApplicationContext.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash);
        }


        /// <summary>
        /// Required by ITorchListener; the torch state is kept in torchOn by the click handler
        /// instead.
        /// </summary>
        public void OnTorchOff()
        {

        }

        public void OnTorchOn()
        {

        }

        /// <summary>
        /// Re-applies both orientation-dependent sizes when the configuration changes.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            setTextViewMargin(newConfig);
            setOverlayFrame(newConfig);


        }

       


        /// <summary>
        /// Sets the status text's bottom margin in raw pixels: 280 in portrait and 75 in landscape;
        /// any other orientation leaves the current margin.
        /// </summary>
        void setTextViewMargin(Configuration newConfig)
        {
            var displayMetrics = Resources.DisplayMetrics;
            int height = (int)(120 * Resources.DisplayMetrics.Density);

            RelativeLayout.LayoutParams txtLayoutP = (RelativeLayout.LayoutParams)txtViewBottomText.LayoutParameters;

            if (newConfig.Orientation == Android.Content.Res.Orientation.Portrait)
            {
                txtLayoutP.BottomMargin = 280;
            }
            else if (newConfig.Orientation == Android.Content.Res.Orientation.Landscape)
            {
                txtLayoutP.BottomMargin = 75;
            }
        }

        /// <summary>
        /// The overlay is a square 65% of the screen width in portrait, or of the height in
        /// landscape, and the decode frame is 70 px narrower and 120 dp tall; e.g. a 1080 px wide
        /// portrait screen at density 3 gives width 702, a 632 x 360 frame and a 702 x 702 overlay.
        /// </summary>
        void setOverlayFrame(Configuration configuration)
        {
            var displayMetrics = Resources.DisplayMetrics;
            int height = (int)(120 * Resources.DisplayMetrics.Density);
            int width = 0;

            if (configuration.Orientation == Android.Content.Res.Orientation.Landscape)
            {
                width = (int)(displayMetrics.HeightPixels * 0.65);
            }
            else
            {
                width = (int)(displayMetrics.WidthPixels * 0.65);
            }
            barcodeScannerView.BarcodeView.FramingRectSize = new Size(width - 70, height);
            greenOverlay.LayoutParameters.Width = width;
            greenOverlay.LayoutParameters.Height = width;
        }


        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }

       



    }

}
