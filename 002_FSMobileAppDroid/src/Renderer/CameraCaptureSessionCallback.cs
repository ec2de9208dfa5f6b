/*
 * Starts the repeating preview once the owner's capture session is configured. It stores the
 * session on the owner, switches the preview request to continuous-picture autofocus, builds it,
 * and repeats it with the owner's capture callback on the background handler. A failed
 * configuration is ignored.
 */
using Android.Hardware.Camera2;

namespace FSMobileApp.Droid.Renderer
{
    public class CameraCaptureSessionCallback : CameraCaptureSession.StateCallback
    {
        private readonly CameraDroid owner;
        public CameraCaptureSessionCallback(CameraDroid owner)
        {
            if (owner == null)
            {
                throw new System.ArgumentNullException("owner");
            }
            this.owner = owner;
        }

        public override void OnConfigureFailed(CameraCaptureSession session)
        {

        }

        public override void OnConfigured(CameraCaptureSession session)
        {
            // A null camera device means the camera is already closed, so the new session is not
            // used.
            if (owner.mCameraDevice == null)
            {
                return;
            }
            // When the session is ready, we start displaying the preview.
            owner.mCaptureSession = session;
            try
            {
                // Auto focus should be continuous for camera preview.
                owner.mPreviewRequestBuilder.Set(CaptureRequest.ControlAfMode, new Java.Lang.Integer((int)ControlAFMode.ContinuousPicture));
                // Finally, we start displaying the camera preview.
                owner.mPreviewRequest = owner.mPreviewRequestBuilder.Build();
                owner.mCaptureSession.SetRepeatingRequest(owner.mPreviewRequest,owner.mCaptureCallback, owner.mBackgroundHandler);
            }
            catch (CameraAccessException ex)
            {
                // Camera access errors are only printed, and the preview then does not start.
                ex.PrintStackTrace();
            }

        }
    }
}
