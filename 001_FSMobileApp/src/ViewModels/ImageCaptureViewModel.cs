/*
 * Turns a camera capture into a preview on the capture screen. OnImageCaptured raises a static
 * event, and the handler of the most recently built instance hides the camera, shows the image and
 * keeps its attachment. Retry brings the camera back. Confirming sends the attachment by message
 * and pops back to the add-images screen.
 */
using FSMobileApp.Models.Camera;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using FSMobileApp.ViewModels.Base;
using System.Threading.Tasks;
using FSMobileApp.Models.Ticket;

namespace FSMobileApp.ViewModels
{
    public class ImageCaptureViewModel : ViewModelBase
    {
        /// <summary>
        /// Static so capture code can report a photo without a reference to this view model;
        /// OnImageCaptured raises it with a null sender.
        /// </summary>
        public static event EventHandler<ImageModel> PhotoCapturedEvent;
        public Image image;
        private bool cameraVisible = true;
        private Attachment Attachment;
        private bool isNavigatedBack;
        /// <summary>
        /// Holds the handler of the latest instance so the next constructor can detach it, leaving
        /// at most one handler from this class's constructors on the event.
        /// </summary>
        private static EventHandler<ImageModel> currentCaptureHandler;
        public bool CameraVisibility
        {
            get { return cameraVisible; }
            set
            {
                cameraVisible = value;
                OnPropertyChanged("CameraVisibility");
            }
        }
        private ImageSource imageSource;
        public ImageSource ImageSource
        {
            get { return imageSource; }
            set
            {
                imageSource = value;
                OnPropertyChanged("ImageSource");
            }
        }

        public ImageCaptureViewModel()
        {
            // The latest instance replaces the previous one on the static event, so a capture updates
            // the current screen only: the camera is hidden, the preview is shown and the attachment
            // is kept for confirmation.
            if (currentCaptureHandler != null)
                PhotoCapturedEvent -= currentCaptureHandler;
            currentCaptureHandler = async (sender, imageModel) =>
            {
                CameraVisibility = false;
                ImageSource = imageModel.ImageSource;
                Attachment = imageModel.Attachment;
            };
            PhotoCapturedEvent += currentCaptureHandler;
        }

        public static void OnImageCaptured(ImageModel imageModel)
        {
            // With no subscriber the captured image is dropped.
            if (PhotoCapturedEvent != null)
                PhotoCapturedEvent(null, imageModel);
        }

        public ICommand RetryCommand => new Command(() => RetryPictureAction());
        public ICommand ImageSelectionCommand => new Command(async () => await ImageSelectionAction());
        /// <summary>
        /// The preview and Attachment stay as they are until the next capture replaces them.
        /// </summary>
        private void RetryPictureAction()
        {
            CameraVisibility = true;
            MessagingCenter.Send(this, "SetOrientationToPortrait", string.Empty);
        }

        private async Task ImageSelectionAction()
        {
            // isNavigatedBack is never cleared here, so each instance sends the attachment and
            // pops at most once, even after repeated taps.
            if (isNavigatedBack)
            {
                return;
            }
            isNavigatedBack = true;
            MessagingCenter.Send(this, "FullSensorOrientation", string.Empty);
            MessagingCenter.Send(this, "AddImageNativeDroid", Attachment);
            await NavigationService.NavigateToPopAsync<AddImagesViewModel>();
        }
    }
}
