/*
 * Drives the Camera2 still-capture sequence from capture results. Progress and completion
 * callbacks both go to Process, which reads and updates the owner's shared mState. From
 * STATE_WAITING_LOCK it checks focus and exposure, then either captures at once or starts
 * precapture. The precapture states wait for auto-exposure to enter and then leave metering before
 * capturing. Any other state makes results change nothing.
 */
using Android.Hardware.Camera2;

namespace FSMobileApp.Droid.Renderer
{
    public class CameraCaptureListener : CameraCaptureSession.CaptureCallback
    {
        /// <summary>
        /// Owner whose state field and capture methods this listener drives. It is required, so a
        /// null owner throws.
        /// </summary>
        private readonly CameraDroid owner;

        public CameraCaptureListener(CameraDroid owner)
        {
            if (owner == null)
            {
                throw new System.ArgumentNullException("owner");
            }
            this.owner = owner;
        }

        public override void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
        {
            Process(result);
        }

        public override void OnCaptureProgressed(CameraCaptureSession session, CaptureRequest request, CaptureResult partialResult)
        {
            Process(partialResult);
        }

        private void Process(CaptureResult result)
        {
            switch (owner.mState)
            {
                case CameraDroid.STATE_PREVIEW:
                    {
                        // We have nothing to do when the camera preview is working normally.
                        break;
                    }
                case CameraDroid.STATE_WAITING_LOCK:
                    {
                        // A null AF state means the device reports no autofocus state, so the
                        // picture is taken without waiting for a lock.
                        var afState = (Java.Lang.Integer)result.Get(CaptureResult.ControlAfState);
                        if (afState == null)
                        {
                            // The state is set before capturing so that later results, which match
                            // no case, cannot trigger a second capture.
                            owner.mState = CameraDroid.STATE_PICTURE_TAKEN;
                            owner.CaptureStillPicture();
                        }
                        else if (((int)ControlAFState.FocusedLocked == afState.IntValue()) ||
                                 ((int)ControlAFState.NotFocusedLocked == afState.IntValue()))
                        {
                            // CONTROL_AE_STATE can be null on some devices

                            var aeState = (Java.Lang.Integer)result.Get(CaptureResult.ControlAeState);
                            // Focus is locked, whether or not it succeeded. The picture is taken
                            // now if exposure has converged or is unreported; otherwise precapture
                            // metering runs first.
                            if (aeState == null ||
                                aeState.IntValue() == (int)ControlAEState.Converged)
                            {
                                owner.mState = CameraDroid.STATE_PICTURE_TAKEN;
                                owner.CaptureStillPicture();
                            }
                            else
                            {
                                owner.RunPrecaptureSequence();
                            }
                        }
                        // Any other AF state, such as still scanning, leaves mState unchanged
                        // until a later result arrives.
                        break;
                    }
                case CameraDroid.STATE_WAITING_PRECAPTURE:
                    {
                        // CONTROL_AE_STATE can be null on some devices

                        var aeState = (Java.Lang.Integer)result.Get(CaptureResult.ControlAeState);
                        if (aeState == null ||
                            aeState.IntValue() == (int)ControlAEState.Precapture ||
                            aeState.IntValue() == (int)ControlAEState.FlashRequired)
                        {
                            // A Precapture or FlashRequired state means metering has started, so
                            // the listener now waits for it to end; a null state also moves on.
                            owner.mState = CameraDroid.STATE_WAITING_NON_PRECAPTURE;
                        }
                        break;
                    }
                case CameraDroid.STATE_WAITING_NON_PRECAPTURE:
                    {
                        // CONTROL_AE_STATE can be null on some devices

                        var aeState = (Java.Lang.Integer)result.Get(CaptureResult.ControlAeState);
                        // Any AE state other than Precapture, or none at all, means metering is
                        // over, so the picture is taken.
                        if (aeState == null || aeState.IntValue() != (int)ControlAEState.Precapture)
                        {
                            owner.mState = CameraDroid.STATE_PICTURE_TAKEN;
                            owner.CaptureStillPicture();
                        }
                        break;
                    }
            }
        }
    }
}
