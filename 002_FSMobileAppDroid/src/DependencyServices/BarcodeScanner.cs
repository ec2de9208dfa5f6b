/*
 * Opens the scan screen for shared code: the caller's handler is subscribed to the main activity's
 * OnScanSuccess event, then ZXing's IntentIntegrator starts CustomScannerActivity with orientation
 * left unlocked.
 */
using Android.App;
using Android.Content;
using Com.Google.Zxing.Integration.Android;
using FSMobileApp.Droid.DependencyServices;
using FSMobileApp.Helpers;
using Java.Lang;
using System;
using Xamarin.Forms;

[assembly: Dependency(typeof(BarcodeScanner))]
namespace FSMobileApp.Droid.DependencyServices
{
    public class BarcodeScanner : IBarcodeScanner
    {
        public void openNativeScanner(EventHandler<string> OnScanSuccess)
        {
            var mainActivity = ((MainActivity)MainActivity.mainActivity);

            // Removing before adding keeps a single subscription when the scanner is opened
            // repeatedly with the same handler.
            mainActivity.OnScanSuccess -= OnScanSuccess;

            mainActivity.OnScanSuccess += OnScanSuccess;

            IntentIntegrator scanIntegrator = new IntentIntegrator(mainActivity);

            scanIntegrator.SetOrientationLocked(false).
                               SetCaptureActivity(Class.FromType(typeof(CustomScannerActivity))).
                               InitiateScan();

        }
    }
}
