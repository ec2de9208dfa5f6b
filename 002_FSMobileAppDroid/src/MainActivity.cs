/*
 * Hosts the Xamarin.Forms app on Android and bridges platform callbacks into it. OnCreate prepares
 * the external FieldService folder, hooks up crash logging, and initializes the Essentials, Forms,
 * maps, image and dialog libraries. It then copies the bundled SQLite database and awaits the
 * media plugin before loading the App, which a static field keeps so that a later OnCreate reuses
 * it. Activity results are routed by request code: picked images are processed off the UI thread
 * and sent as "ImagesSelected", and scan results raise OnScanSuccess. Permission results resume
 * work parked in the static AndroidDownloader and fileHelper fields.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Content.PM;
using Android.Gms.Common;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Com.Google.Zxing.Integration.Android;
using EvleLio.Utils;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Plugin.Media;
using Xamarin.Essentials;
using Xamarin.Forms;
using Matcha.BackgroundService.Droid;
using Firebase.Iid;
using Android.Util;
using System.Collections.Generic;
using Xamarin.Forms.GoogleMaps.Android;
using System.IO;
using Acr.UserDialogs;
using FSMobileApp.Droid.Services;
using System.Threading;
using Android.Net;
using Android.Provider;
using FFImageLoading.Forms.Platform;
using FSMobileApp.Droid.Helpers;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Views;
using Xamarin.Forms.GoogleMaps.Android.Factories;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace FSMobileApp.Droid
{
    /// <summary>
    /// Declares ScreenSize and Orientation changes as handled, so a rotation calls
    /// OnConfigurationChanged instead of recreating the activity and rerunning OnCreate; the
    /// AdjustNothing mode set here is replaced at runtime by AdjustResize in OnCreate.
    /// </summary>
    [Activity(Label = "MP FieldPlus", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = false,
         ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, WindowSoftInputMode = SoftInput.AdjustNothing)]

    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// OnCreate assigns this only through ??, so a second OnCreate in the same process loads
        /// the same App instance instead of building a new one.
        /// </summary>
        private static App formsApp;
        /// <summary>
        /// One of the two request codes, together with 49374, that OnActivityResult treats as a
        /// scan result; only this one also shows a toast with the code.
        /// </summary>
        public const int CUSTOMIZED_REQUEST_CODE = 0x0000ffff;
        /// <summary>
        /// Matched in OnRequestPermissionsResult, where a grant writes FileHelper.LogText through
        /// fileHelper.
        /// </summary>
        public const int LogFileStorageRequestCode = 2;
        /// <summary>
        /// Matched in OnRequestPermissionsResult, where a grant restarts the download parked in
        /// AndroidDownloader.
        /// </summary>
        public const int AttachmentsFileStorageRequestCode = 1;
        /// <summary>
        /// Holds a pending download across a permission request: its Url, or else its FileName and
        /// FileStream, are read back when the attachments permission result arrives.
        /// </summary>
        public static AndroidDownloader AndroidDownloader;
        /// <summary>
        /// Both are requested together in OnStart whenever the fine-location check fails.
        /// </summary>
        readonly string[] PermissionsLocation = { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation };
        private const string permission = Android.Manifest.Permission.AccessFineLocation;
        private const string permissionCamera = Android.Manifest.Permission.Camera;
        /// <summary>
        /// Request code sent with the location request; no case in OnRequestPermissionsResult
        /// matches it, so that result only reaches the plugin, Essentials and base handlers.
        /// </summary>
        private const int RequestLocationId = 0;
        public int captureTaps;
        /// <summary>
        /// Instance and mainActivity are both set to the activity in OnCreate, so they point at the
        /// most recently created instance.
        /// </summary>
        public static MainActivity Instance;
        public static MainActivity mainActivity = null;
        static readonly string TAG = "MainActivity";
        /// <summary>
        /// Backing delegate for OnScanSuccess, invoked from OnActivityResult with the SCAN_RESULT
        /// string.
        /// </summary>
        private EventHandler<string> _OnScanSuccess;
        public event EventHandler<string> OnScanSuccess
        {
            add
            {
                // Locks on the activity so that concurrent subscriptions do not lose a handler
                // while the delegates are combined.
                lock (this)
                {
                    _OnScanSuccess += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _OnScanSuccess = null;
                }
            }
        }
        internal static readonly string CHANNEL_ID = "fs_lite_channel";
        internal static readonly int NOTIFICATION_ID = 100;
        public static FileHelper fileHelper;
        /// <summary>
        /// Request code that OnActivityResult uses to recognise the result of the image
        /// multi-picker.
        /// </summary>
        private int MultiPickerResultCode = 9793;

        /// <summary>
        /// Runs as async void. Everything after the await on InitializeMediaPlugin, including
        /// LoadApplication and notification channel creation, runs only after the media plugin has
        /// finished, by which time OnCreate has already returned to Android.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            mainActivity = this;

            // Create the external files folder
            Java.IO.File myDirectory = Android.App.Application.Context.GetExternalFilesDir("FieldService");
            // Creates the folder and any missing parents when it does not exist yet, so later
            // writes under Common.ExternalFilePath and the crash-log path have a target.
            if (!myDirectory.Exists())
            {
                myDirectory.Mkdirs();
            }
            Common.ExternalFilePath = Android.App.Application.Context.GetExternalFilesDir("FieldService").AbsolutePath;

            // These layout resources are assigned before base.OnCreate so that the Forms activity
            // inflates the custom tab bar and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Logs each launch extra read as a string, for debugging only; nothing else here reads
            // them.
            if (Intent.Extras != null)
            {
                foreach (var key in Intent.Extras.KeySet())
                {
                    var value = Intent.Extras.GetString(key);
                    Log.Debug(TAG, "Key: {0} Value: {1}", key, value);
                }
            }

            BackgroundAggregator.Init(this);
            base.OnCreate(savedInstanceState);
            Instance = this;
            // Threads created from here on default to en-US formatting; the next line changes
            // currency decimal digits only on the current thread's culture.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
            System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalDigits = 2;
            Xamarin.Forms.Forms.SetFlags("UseLegacyRenderers");


            // Both handlers wrap the exception and pass it to LogUnhandledException. They are
            // attached before the libraries below initialize, so unhandled failures during the
            // rest of startup are logged too.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

            // Essentials receives this activity before Forms starts; its permission results are
            // forwarded later in OnRequestPermissionsResult.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Xamarin.Forms.FormsMaterial.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            CachedImageRenderer.Init(true);
            var config = new PlatformConfig
            {
                // Use our own BitmapDescriptorFactory
                BitmapDescriptorFactory = new Repository.CachingNativeBitmapDescriptorFactory()
            };
            Xamarin.FormsGoogleMaps.Init(this, savedInstanceState, config);
            Acr.UserDialogs.UserDialogs.Init(this);

            // Runs synchronously before the App is loaded, so the copy step finishes before any
            // Forms code runs.
            CopySqliteFileToSharedFolder();

            // Fix to resize windows and avoid Virtual Keyboard to hide objects
            Window.SetSoftInputMode(SoftInput.AdjustResize);
            // Installs a layout listener on the content view's first child that resizes it to the
            // visible window height whenever that height changes; see the nested class below.
            AndroidBug5497WorkaroundForXamarinAndroid.assistActivity(this);

            await InitializeMediaPlugin(savedInstanceState);
            formsApp = formsApp ?? new App();
            LoadApplication(formsApp);
            Window.SetSoftInputMode(SoftInput.AdjustResize);
            // The result is ignored here; an unresolvable failure has already finished the
            // activity inside the call.
            IsPlayServicesAvailable();
            CreateNotificationChannel();
            // Logs only whether a token exists, not the token itself.
            Log.Debug(TAG, "InstanceID token available: " + !string.IsNullOrEmpty(FirebaseInstanceId.Instance.Token));
            // Sets the Forms platform-specific soft-input mode on the loaded App to Resize,
            // matching the window mode set above.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
        }

        /// <summary>
        /// Copies the incoming configuration with FontScale forced to 1 and applies it as an
        /// override, so the system font-size setting does not scale the app's text. Any failure is
        /// swallowed and the unmodified configuration stays in effect.
        /// </summary>
        protected override void AttachBaseContext(Context @base)
        {
            base.AttachBaseContext(@base);

            try
            {
                Configuration config = new Configuration(@base.Resources.Configuration);
                config.FontScale = 1;

                ApplyOverrideConfiguration(config);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Because of the declared ConfigChanges, this runs on rotation. The "config" message is
        /// sent only while the root page is a NavigationPage whose current page is an
        /// ImageCaptureView, so only that page is told about the change.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            NavigationPage navigationPage = Xamarin.Forms.Application.Current.MainPage as NavigationPage;

            if (navigationPage != null && (navigationPage.CurrentPage is ImageCaptureView))
            {
                MessagingCenter.Send(this, "config", true);
            }
        }

        /// <summary>
        /// Sets the current-activity plugin before initializing CrossMedia. OnCreate awaits this
        /// before loading the App, and GetRealPathFromURI later reads
        /// CrossCurrentActivity.Current.Activity.
        /// </summary>
        public async Task InitializeMediaPlugin(Bundle bundle)
        {
            //Initialize the Media plugin for newer versions of Android.
            CrossCurrentActivity.Current.Init(this, bundle);
            await CrossMedia.Current.Initialize();
        }

        /// <summary>
        /// The plugin call sits in its own try so that a failure there does not stop the
        /// request-code handling or the Essentials and base forwarding below.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
            catch (Exception)
            {
            }
            switch (requestCode)
            {
                case AttachmentsFileStorageRequestCode:
                    // Only the first grant result is checked. A pending URL takes precedence over
                    // a pending byte stream, and nothing happens when neither is set or the
                    // permission was denied.
                    if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                    {
                        if (AndroidDownloader != null && !string.IsNullOrEmpty(AndroidDownloader.Url))
                        {
                            AndroidDownloader.InitiateDownloadFile(AndroidDownloader.Url, AndroidDownloader.FileName);
                        }
                        else if (AndroidDownloader != null && AndroidDownloader.FileStream != null)
                        {
                            AndroidDownloader.InitiateDownloadFileWithBytes(AndroidDownloader.FileName, AndroidDownloader.FileStream);
                        }
                    }
                    break;

                case LogFileStorageRequestCode:
                    // Writes only when a helper was stored before the request; a denial leaves the
                    // log unwritten.
                    if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted && fileHelper != null)
                    {
                        fileHelper.WriteLogs(FileHelper.LogText);
                    }
                    break;
            }
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Runs each time the activity becomes visible. If fine location is granted, it returns.
        /// Otherwise it asks for coarse and fine location again with code 0. The result of the
        /// rationale check is discarded, so the request is made either way.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            int locationPermission = (int)CheckSelfPermission(permission);
            if (locationPermission == (int)Android.Content.PM.Permission.Granted)
                return;
            ShouldShowRequestPermissionRationale(permission);
            RequestPermissions(PermissionsLocation, RequestLocationId);
        }

        /// <summary>
        /// Rechecks Play Services on every return to the foreground; an unresolvable error finishes
        /// the activity here too.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            IsPlayServicesAvailable();
        }

        /// <summary>
        /// Opens the bundled database asset and looks among installed packages for one with this
        /// fixed SharedUserId but a different package name. It records the first match in
        /// SharedCodeUtils.SharedPackageName, then hands the reader to the copy routine, and the
        /// using disposes the reader afterwards.
        /// </summary>
        void CopySqliteFileToSharedFolder()
        {
            BinaryReader br = new BinaryReader(Android.App.Application.Context.Assets.Open(Path.GetFileName("talrerio.db")));
            using (br)
            {
                PackageManager pm = PackageManager;
                var packagenames = pm.GetInstalledPackages(0);
                // The null-conditional chain leaves SharedPackageName null when the package list
                // is null or no other package matches.
                var sharedpackage = packagenames?.Where(x => x.SharedUserId == "com.talrerio");
                var sharedpackage2 = sharedpackage?.FirstOrDefault(x => x.PackageName != AppInfo.PackageName);
                SharedCodeUtils.SharedPackageName = sharedpackage2?.PackageName;
                SharedCodeUtils.CopySqliteFileToSharedFolder(br, "");
            }
        }
        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }
            var channel = new NotificationChannel(CHANNEL_ID,
                "FCM Notifications",
                NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };
            var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
            if (notificationManager != null)
            {
                notificationManager.CreateNotificationChannel(channel);
            }
        }

        /// <summary>
        /// Returns true only on success. A user-resolvable error prints its message and returns
        /// false. Any other error prints a message, finishes the activity and returns false.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    Common.PrintMessage(GoogleApiAvailability.Instance.GetErrorString(resultCode));
                else
                {
                    Common.PrintMessage("This device is not supported");
                    Finish();
                }
                return false;
            }
            Common.PrintMessage("Google Play Services is available.");
            return true;
        }

        static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            // The original exception becomes the inner exception, so the logged text names which
            // handler caught it.
            Exception exception = new Exception("TaskSchedulerOnUnobservedTaskException", unobservedTaskExceptionEventArgs.Exception);
            LogUnhandledException(exception);
        }

        static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // ExceptionObject is cast with as, so an object that is not an Exception becomes a
            // null inner exception and only the wrapper message is logged.
            Exception exception = new Exception("CurrentDomainOnUnhandledException", unhandledExceptionEventArgs.ExceptionObject as Exception);
            LogUnhandledException(exception);
        }

        /// <summary>
        /// Writes the same report to Fatal.log in the personal folder, overwritten on every crash
        /// and read by DisplayCrashReport. It also writes a new FieldService_&lt;ticks&gt;.log in
        /// the external FieldService folder, so earlier crashes are kept, and then sends the text
        /// to the Android error log. Any exception while logging is swallowed and silently skips
        /// the remaining steps.
        /// </summary>
        internal static void LogUnhandledException(Exception exception)
        {
            try
            {
                const string errorFileName = "Fatal.log";
                var libraryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                var errorReportPath = Path.Combine(libraryPath, errorFileName);

                var errorMessage = String.Format("Time: {0}\r\nError: Unhandled Exception\r\n{1}", DateTime.Now, exception.ToString());
                File.WriteAllText(errorReportPath, errorMessage);

                var folderPath = Android.App.Application.Context.GetExternalFilesDir("FieldService").AbsolutePath;
                var fileName = Path.Combine(folderPath, "FieldService_" + DateTime.Now.Ticks + ".log");
                File.WriteAllText(fileName, errorMessage);

                Android.Util.Log.Error("Crash Report", errorMessage);
            }
            // just suppress any error logging exceptions
            catch
            {
            }
        }

        /// <summary>
        /// Shows the saved crash report and lets the user clear it.
        /// </summary>
        [Conditional("DEBUG")]
        void DisplayCrashReport()
        {
            // Because of [Conditional("DEBUG")], calls to this method are removed from non-DEBUG
            // builds. It reads the Fatal.log written by LogUnhandledException.
            const string errorFileName = "Fatal.log";
            var libraryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var errorFilePath = Path.Combine(libraryPath, errorFileName);

            // With no crash recorded, no dialog is shown.
            if (!File.Exists(errorFilePath))
            {
                return;
            }

            var errorText = File.ReadAllText(errorFilePath);

            new AlertDialog.Builder(this)
                .SetPositiveButton("Clear", (sender, args) =>
                {
                    // Deleting the file means the report is not shown again until another crash
                    // writes it.
                    File.Delete(errorFilePath);
                })
                .SetNegativeButton("Close", (sender, args) =>
                {
                    // User pressed Close.
                })
                .SetMessage(errorText)
                .SetTitle("Crash Report")
                .Show();
        }

        /// <summary>
        /// Dispatches by request code: the multi-picker result, the two scan codes, or anything
        /// else to the base class.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == MultiPickerResultCode)
            {
                // A non-Ok result sends an empty list on "ImagesSelected"; an Ok result with null
                // data sends nothing.
                if (resultCode == Result.Ok)
                {
                    if (data != null)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await LoadImageData(data);
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send(((App)Xamarin.Forms.Application.Current), "ImagesSelected", new List<Attachment>());
                    });
                }
                return;
            }
            else if (requestCode == MainActivity.CUSTOMIZED_REQUEST_CODE || requestCode == 49374)
            {
                if (requestCode == MainActivity.CUSTOMIZED_REQUEST_CODE)
                {
                    Toast.MakeText(this, "REQUEST_CODE = " + requestCode, ToastLength.Long).Show();
                }
                IntentResult result = IntentIntegrator.ParseActivityResult(requestCode, data);
                // The scan is reported only for Ok results whose extras contain SCAN_RESULT.
                if (resultCode == Result.Ok && data != null && data.Extras.ContainsKey("SCAN_RESULT"))
                {
                    _OnScanSuccess?.Invoke(this, data.GetStringExtra("SCAN_RESULT"));
                }
            }
            else
            {
                base.OnActivityResult(requestCode, resultCode, data);
                return;
            }
        }

        /// <summary>
        /// Resolves each picked URI to a file path on a thread-pool thread. It processes each image
        /// through ImageHelpers.RotateImage, saves the bytes under TempMedia, and collects an
        /// Attachment with the saved path, the bytes and the original file name. The list is then
        /// sent as "ImagesSelected" on the main thread. URIs whose path cannot be resolved are
        /// skipped, so the list may be shorter than the selection, or empty.
        /// </summary>
        private async Task LoadImageData(Intent data)
        {
            List<Attachment> images = new List<Attachment>();

            var clipData = data.ClipData;

            await Task.Run(() =>
            {
                // ClipData carries the items when several were picked; otherwise the single pick
                // arrives in data.Data.
                if (clipData != null)
                {
                    for (int i = 0; i < clipData.ItemCount; i++)
                    {
                        ClipData.Item itemAt = clipData.GetItemAt(i);
                        Android.Net.Uri uri = itemAt.Uri;
                        var realPath = GetRealPathFromURI(uri);
                        if (realPath != null)
                        {
                            byte[] imageData = ImageHelpers.RotateImage(realPath, 1, 80);
                            var path = ImageHelpers.SaveFile("TempMedia", imageData, Path.GetFileName(realPath));
                            images.Add(new Attachment { AttachmentPath = path, FileStream = imageData, Name = Path.GetFileName(realPath) });
                        }
                    }
                    clipData.Dispose();
                }
                else
                {
                    var uri = data.Data;
                    var realPath = GetRealPathFromURI(uri);
                    if (!string.IsNullOrEmpty(realPath))
                    {
                        byte[] imageData = ImageHelpers.RotateImage(realPath, 1, 80);
                        var path = ImageHelpers.SaveFile("TempMedia", imageData, Path.GetFileName(realPath));
                        images.Add(new Attachment { AttachmentPath = path, FileStream = imageData, Name = Path.GetFileName(realPath) });
                    }
                }
                data.Dispose();
            });

            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send(((App)Xamarin.Forms.Application.Current), "ImagesSelected", images);
            });
        }

        /// <summary>
        /// Resolves a content URI to a file path in two ways. If querying the URI returns a Data
        /// column, the first row's value is used. Otherwise the document id is split as type:id, so
        /// "image:42" gives id "42". That id is looked up as _id in the internal image store and,
        /// when that returns no rows, in the external one. Any exception, such as an id without a
        /// colon, shows a toast and returns null.
        /// </summary>
        public static string GetRealPathFromURI(Android.Net.Uri contentURI)
        {
            Android.Database.ICursor cursor = null;
            try
            {
                string realPath = string.Empty;
                cursor = CrossCurrentActivity.Current.Activity.ContentResolver.Query(contentURI, null, null, null, null);
                cursor.MoveToFirst();
                int idx = cursor.GetColumnIndex(MediaStore.Images.ImageColumns.Data);
                if (idx != -1)
                {
                    string mimeType = CrossCurrentActivity.Current.Activity.ContentResolver.GetType(contentURI);
                    int photoId = cursor.GetColumnIndex(MediaStore.Images.ImageColumns.Id);
                    string filePath = cursor.GetString(idx);

                    realPath = filePath;
                }
                else
                {
                    var wholeID = DocumentsContract.GetDocumentId(contentURI);
                    // Split at colon, use second item in the array
                    string[] ids = wholeID.Split(':');
                    string id = ids[1];
                    string selection = "_id=?";
                    string[] projection = { MediaStore.Images.Media.InterfaceConsts.Data };
                    global::Android.Net.Uri internalUri = MediaStore.Images.Media.InternalContentUri;
                    global::Android.Net.Uri externalUri = MediaStore.Images.Media.ExternalContentUri;

                    string type = ids[0];

                    if (type == "image")
                    {
                        selection = "_id=?";
                        projection = new string[] { MediaStore.Images.Media.InterfaceConsts.Data };
                    }

                    projection = new string[] { MediaStore.Images.Media.InterfaceConsts.Data };
                    cursor = CrossCurrentActivity.Current.Activity.ContentResolver.Query(internalUri, projection, selection, new string[] { id }, null);
                    if (cursor.Count == 0)
                    {
                        cursor = CrossCurrentActivity.Current.Activity.ContentResolver.Query(externalUri, projection, selection, new string[] { id }, null);
                    }

                    int columnIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
                    cursor.MoveToFirst();
                    realPath = cursor.GetString(columnIndex);
                }
                return realPath;
            }
            catch (Exception)
            {
                // The toast is posted to the main thread from a new thread, so the caller,
                // possibly a background task as in LoadImageData, gets null back without waiting
                // for the UI.
                new Thread(new ThreadStart(delegate
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        Toast.MakeText(CrossCurrentActivity.Current.Activity, "Unable to get path", ToastLength.Long).Show();
                    });
                })).Start();
            }
            finally
            {
                // Closes whichever cursor the variable holds at the end, from either the first
                // query or the image-store query.
                if (cursor != null)
                {
                    cursor.Close();
                    cursor.Dispose();
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps the activity's content view sized to the visible window. On each global layout
        /// pass, it compares the usable height with the last one seen. When that height has
        /// changed, for example because the soft keyboard opened, it sets the view's height and
        /// requests a new layout.
        /// </summary>
        public class AndroidBug5497WorkaroundForXamarinAndroid
        {
            private Android.Views.View mChildOfContent;
            private int usableHeightPrevious;
            private FrameLayout.LayoutParams frameLayoutParams;

            public static void assistActivity(Activity activity)
            {
                new AndroidBug5497WorkaroundForXamarinAndroid(activity);
            }

            private AndroidBug5497WorkaroundForXamarinAndroid(Activity activity)
            {
                // Takes the first child of the system content frame; its layout params are cast to
                // FrameLayout.LayoutParams because the parent is a FrameLayout.
                FrameLayout content = (FrameLayout)activity.FindViewById(global::Android.Resource.Id.Content);
                mChildOfContent = content.GetChildAt(0);
                var observer = mChildOfContent.ViewTreeObserver;
                observer.GlobalLayout += (sender, e) =>
                {
                    possiblyResizeChildOfContent();
                };
                frameLayoutParams = (FrameLayout.LayoutParams)mChildOfContent.LayoutParameters;
            }

            /// <summary>
            /// Example: with a root height of 1920 and a usable height of 1200, the difference is
            /// 720, so the height becomes 1920 − 720 = 1200, the usable height. The previous value
            /// starts at 0, so the first layout pass always resizes, and later passes resize only
            /// when the height changes.
            /// </summary>
            private void possiblyResizeChildOfContent()
            {
                int usableHeightNow = computeUsableHeight();
                if (usableHeightNow != usableHeightPrevious)
                {
                    int usableHeightSansKeyboard = mChildOfContent.RootView.Height;
                    int heightDifference = usableHeightSansKeyboard - usableHeightNow;
                    // Make changes to the view's layout params here...
                    frameLayoutParams.Height = usableHeightSansKeyboard - heightDifference;
                    mChildOfContent.RequestLayout();
                    usableHeightPrevious = usableHeightNow;
                }
            }

            /// <summary>
            /// Below API 21 the result is bottom minus top of the visible frame, e.g. 1200 − 72 =
            /// 1128; from API 21 on it is the frame's bottom, 1200, which includes the area above
            /// the top edge.
            /// </summary>
            private int computeUsableHeight()
            {
                Android.Graphics.Rect r = new Android.Graphics.Rect();
                mChildOfContent.GetWindowVisibleDisplayFrame(r);
                if ((int)Build.VERSION.SdkInt < 21)
                {
                    return (r.Bottom - r.Top);
                }
                else
                {
                    return (r.Bottom);
                }
            }
        }
    }
}
