/*
 * Hosts the native CameraDroid view for the Forms CameraView and carries a captured photo from
 * file to view model. CaptureImageSuccess runs on the main thread. It hides the camera view,
 * records the file path in FilePath, clears CameraDroid.IsImageProcessing and starts Picasso
 * compression with the thumbnail flag. Bytes passed to the static CompressImage are raised through
 * the static ImageCompressEvent to every subscribed renderer. Each renderer's handler then shows
 * the view again, saves the bytes under TempMedia using FilePath's file name, wraps them in an
 * Attachment and ImageModel, hands that to ImageCaptureViewModel.OnImageCaptured and resets
 * MainActivity's capture tap count.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.Util;
using Android.Views;

using FSMobileApp.Droid;
using FSMobileApp.Droid.Helpers;
using FSMobileApp.Droid.Renderer;
using FSMobileApp.Models.Camera;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Renderer;
using FSMobileApp.Renderer.CameraView;
using FSMobileApp.ViewModels;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CameraView), typeof(CameraViewServiceRenderer))]
namespace FSMobileApp.Droid.Renderer
{
    public class CameraViewServiceRenderer : ViewRenderer<CameraView, CameraDroid>
    {
        /// <summary>
        /// Created anew in OnElementChanged; both the compress handler and CaptureImageSuccess
        /// reach its mainView, and any exception from that inside their try blocks is only logged.
        /// </summary>
        CameraDroid _camera;
        readonly Android.Content.Context _context;
        readonly EventHandler<byte[]> _imageCompressHandler;

        public CameraViewServiceRenderer(Android.Content.Context context) : base(context)
        {
            _context = context;

            // The handler is added to a static event per renderer and removed when the renderer
            // is disposed.
            _imageCompressHandler = async (sender, imageRotated) =>
            {
                try
                {
                    _camera.mainView.Visibility = ViewStates.Visible;
                    // The factory opens a new MemoryStream over the same byte array each time the
                    // source is read, so the image can be loaded more than once.
                    ImageSource imageSource = ImageSource.FromStream(() => new MemoryStream(imageRotated));

                    // The saved copy reuses the captured file's name, e.g. a FilePath ending in
                    // IMG_1.jpg is saved as IMG_1.jpg inside TempMedia.
                    string fileName = System.IO.Path.GetFileName(FilePath);
                    string savedImagePath = ImageHelpers.SaveFile("TempMedia", imageRotated, fileName);

                    Attachment attachment = new Attachment()
                    {
                        AttachmentPath = savedImagePath,
                        FileStream = imageRotated,
                        Name = System.IO.Path.GetFileName(savedImagePath)
                    };

                    ImageModel imageModel = new ImageModel
                    {
                        ImageSource = imageSource,
                        Attachment = attachment
                    };

                    ImageCaptureViewModel.OnImageCaptured(imageModel);
                    // captureTaps is reset only after the model has been handed on and a 100 ms
                    // pause has passed.
                    await Task.Delay(100);

                    MainActivity.mainActivity.captureTaps = 0;
                }
                catch (Exception ex)
                {
                    Log.Debug("ImageCompressEvent Exception", ex.Message.ToString());
                }
            };
            ImageCompressEvent += _imageCompressHandler;
        }

        /// <summary>
        /// Path of the latest captured file, written by CaptureImageSuccess and read by the
        /// compress handler; empty until the first capture arrives.
        /// </summary>
        public string FilePath = "";

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing the handler from the static event stops it from holding this renderer
                // and from changing a disposed camera view.
                ImageCompressEvent -= _imageCompressHandler;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Every element change builds a new CameraDroid linked back to this renderer, but it
        /// becomes the native control only when none exists yet.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<CameraView> e)
        {
            base.OnElementChanged(e);
            _camera = new CameraDroid(Context);
            _camera.cameraViewServiceRenderer = this;
            if (Control == null)
            {
                SetNativeControl(_camera);
            }
            if (e.NewElement != null)
            {
                if (_camera != null)
                {
                    cameraView = e.NewElement;
                }
            }
        }

        /// <summary>
        /// The result is acted on only when arg is present and IsImageProcessing is set; the flag
        /// is cleared before the compression await, so a second queued callback for the same
        /// capture does nothing.
        /// </summary>
        public void CaptureImageSuccess(Tuple<string, CameraOptions> arg)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (arg != null && CameraDroid.IsImageProcessing)
                {
                    try
                    {
                        _camera.mainView.Visibility = ViewStates.Gone;
                        // select actual orientation
                        MainActivity.mainActivity.RequestedOrientation = ScreenOrientation.FullSensor;
                        string strBitmap = arg.Item1; //bitmap data path

                        FilePath = strBitmap; //image file path

                        CameraOptions options = arg.Item2;

                        CameraDroid.IsImageProcessing = false;
                        // Thumbnail captures pass true to the compressor; every other
                        // CameraOptions value passes false.
                        if (options == CameraOptions.Thumbnail)
                        {
                            await ImageHelpers.CompressImageUsingPicasso(strBitmap, true);
                        }
                        else
                        {
                            await ImageHelpers.CompressImageUsingPicasso(strBitmap, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Debug("exception", ex.Message.ToString());
                    }
                }
            });
        }

        /// <summary>
        /// Static, so one compressed image reaches the handler of every renderer subscribed at that
        /// moment.
        /// </summary>
        public static event EventHandler<byte[]> ImageCompressEvent;

        private CameraView cameraView;

        private Tuple<string, CameraOptions> imageResult;

        /// <summary>
        /// Raised with a null sender; when no renderer is subscribed the bytes are dropped.
        /// </summary>
        public static void CompressImage(byte[] imageBytes)
        {
            ImageCompressEvent?.Invoke(null, imageBytes);
        }
    }
}
