/*
 * Turns image files into scaled, upright JPEG bytes and saves them to app storage. RotateImage and
 * RotateImageForNativeCamera decode the file synchronously. They read its bounds, fit it within
 * 1280 by 1024, pick a power-of-two sample size, read the EXIF rotation, rotate, and encode at
 * quality 80. CompressImageUsingPicasso and CompressImageInNative hand the file to Picasso
 * instead, which later calls TargetBitmap.OnBitmapLoaded. That callback mirrors front-camera
 * frames, encodes a JPEG and passes the bytes to CameraViewServiceRenderer.CompressImage.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Net;
using Android.OS;
using FSMobileApp.Droid.Renderer;
using FSMobileApp.Models.Ticket;
using EvleLio.Utils;
using Java.Lang;
using Java.Sql;
using Square.Picasso;

namespace FSMobileApp.Droid.Helpers
{
    /// <summary>
    /// Picasso target that receives the decoded bitmap. Only OnBitmapLoaded does any work; the
    /// failure, placeholder and lifecycle callbacks are empty.
    /// </summary>
    public class TargetBitmap : Java.Lang.Object, ITarget
    {
        /// <summary>
        /// Stays null until OnBitmapLoaded runs, which then fills it with the JPEG bytes of the
        /// loaded bitmap.
        /// </summary>
        public byte[] imageBytes;
        public bool isFrontCam;
        public void Disposed()
        {
            
        }

        public void DisposeUnlessReferenced()
        {
            
        }

        public void Finalized()
        {
           
        }

        public void OnBitmapFailed(Java.Lang.Exception errorDrawable, Drawable p1)
        {
            
        }

        public void OnBitmapLoaded(Bitmap bitmap, Picasso.LoadedFrom loadedFrom)
        {
            if (isFrontCam)
            {
                bitmap = ImageHelpers.flip(bitmap);
            }
            using (MemoryStream memoryStream = new MemoryStream())
            {
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 80, memoryStream);
                imageBytes = memoryStream.ToArray();
                memoryStream.Close();
                memoryStream.Dispose();
            }
            // The bytes are passed on from here because the Picasso request methods return before
            // this callback runs.
            CameraViewServiceRenderer.CompressImage(imageBytes);
        }

        public void OnPrepareLoad(Drawable placeHolderDrawable)
        {
            
        }
    }
    public static class ImageHelpers
    {
        /// <summary>
        /// Strong reference to the latest Picasso target. Picasso keeps targets only weakly, so
        /// without this the target could be collected before OnBitmapLoaded runs. Each
        /// CompressImageUsingPicasso call replaces it.
        /// </summary>
        private static TargetBitmap pendingTarget;
        /// <summary>
        /// Returns an empty string for null bytes. Otherwise it creates the folder under the app's
        /// external pictures directory if needed, overwrites any file with the same name, and
        /// returns the full path.
        /// </summary>
        public static string SaveFile(string collectionName, byte[] imageByte, string fileName)
        {
            if (imageByte == null)
                return string.Empty;

            Java.IO.File androidPicturesDir1 = new Java.IO.File(Android.App.Application.Context.
                        GetExternalFilesDir(Android.OS.Environment.DirectoryPictures), collectionName);
            if (!androidPicturesDir1.Exists())
                androidPicturesDir1.Mkdirs();

            var fileData = new Java.IO.File(androidPicturesDir1, fileName);
            System.IO.File.WriteAllBytes(fileData.Path, imageByte);
            return fileData.Path;
        }
        public static Bitmap flip(Bitmap src)
        {
            Matrix matrix = new Matrix();
            matrix.PreScale(-1.0f, 1.0f);//use 1 to remvoe top to down flip for frontcam image
            return Bitmap.CreateBitmap(src, 0, 0, src.Width, src.Height, matrix, true);
        }
        public static byte[] RotateImage(string path, float scaleFactor = 1, int quality = 80)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            byte[] imageByteArray;

            var options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true,
                InPurgeable = false
            };
            // With InJustDecodeBounds set, this call only fills OutWidth and OutHeight and loads
            // no pixels.
            Bitmap myBitmap = BitmapFactory.DecodeFile(path, options);
            int myBitmapRotation = GetRotation(path);
            int bitmapWidth = options.OutWidth;
            int bitmapHeight = options.OutHeight;
           // Example: a 4000 x 3000 photo gives min(1280/4000, 1024/3000) = min(0.32, 0.341) =
           // 0.32, so the target size is 1280 x 960.
           scaleFactor = System.Math.Min(((float)1280 / bitmapWidth), ((float)1024 / bitmapHeight));
            float resizedWidth = bitmapWidth, resizedHeight = bitmapHeight;
            // Factors of 0.9 and above keep the original size, so images smaller than the limit
            // are never enlarged and images only slightly larger are left as they are.
            if (scaleFactor < 0.9)
            {
                resizedWidth = bitmapWidth * scaleFactor;
                resizedHeight = bitmapHeight * scaleFactor;
            }
            //First decode with inJustDecodeBounds=true to check dimensions
            options.InSampleSize = ImageHelpers.CalculateInSampleSize(options, resizedWidth, resizedHeight);
            // Turning bounds-only mode off makes the next decode return real pixels.
            options.InJustDecodeBounds = false;
            myBitmap = BitmapFactory.DecodeFile(path, options);

            Bitmap resizedBitmap = null;
            Bitmap rotated = null;
            
            try
            {
                // Brings the coarsely sampled bitmap to the exact target size, with filtering on.
                resizedBitmap = Bitmap.CreateScaledBitmap(myBitmap,
                    (int)resizedWidth, (int)resizedHeight, true);
                rotated = resizedBitmap;
                if (myBitmapRotation != 0)
                {
                    Matrix matrix = new Matrix();
                    // Rotating by the EXIF angle writes the orientation into the pixels, because
                    // the JPEG encoded below carries no orientation tag.
                    matrix.PostRotate(myBitmapRotation);
                    rotated = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, matrix, true);
                }
                
                //Save Rotated bitmap
                using (MemoryStream stream = new MemoryStream())
                {
                    rotated.Compress(Bitmap.CompressFormat.Jpeg, 80, stream);
                    imageByteArray = stream.ToArray();
                    stream.Close();
                    stream.Dispose();
                }
            }
            catch (System.Exception e)
            {
                // Any failure while scaling, rotating or encoding makes the method return null.
                imageByteArray = null;
                Common.PrintMessage("Image scaling failed: " + e.StackTrace);
            }
            finally
            {
                // Native bitmap memory is released here on both success and failure, and a garbage
                // collection is then forced.
                resizedBitmap?.Recycle();
                myBitmap?.Recycle();
                resizedBitmap?.Dispose();
                myBitmap?.Dispose();
                rotated?.Dispose();
                System.GC.Collect();
            }
            return imageByteArray;
        }
        public static byte[] CompressImageInNative(string path)
        {
            TargetBitmap bitmapTarget = new TargetBitmap();
            try
            {
                // Loads the file center-cropped to exactly 400 x 400 into a new TargetBitmap,
                // whose bytes are set by OnBitmapLoaded.
                Picasso.Get()
                .Load("file://" + path)
                .Resize(400, 400)
                .CenterCrop()
                .Into(bitmapTarget);
                return bitmapTarget.imageBytes;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Exception e" + ex.Message);
            }
            return bitmapTarget.imageBytes;
        }
        public static byte[] RotateImageForNativeCamera(string path, bool isFrontCam = false)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            byte[] imageByteArray;

            var options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true,
                InPurgeable = false
            };
            Bitmap myBitmap = BitmapFactory.DecodeFile(path, options);
            int myBitmapRotation = GetRotationForNativeCamera(path, isFrontCam);
            int bitmapWidth = options.OutWidth;
            int bitmapHeight = options.OutHeight;
            float scaleFactor = System.Math.Min(((float)1280 / bitmapWidth), ((float)1024 / bitmapHeight));
            float resizedWidth = bitmapWidth, resizedHeight = bitmapHeight;
            if (scaleFactor < 0.9)
            {
                resizedWidth = bitmapWidth * scaleFactor;
                resizedHeight = bitmapHeight * scaleFactor;
            }
            //First decode with inJustDecodeBounds=true to check dimensions
            options.InSampleSize = ImageHelpers.CalculateInSampleSize(options, resizedWidth, resizedHeight);
            options.InJustDecodeBounds = false;
            myBitmap = BitmapFactory.DecodeFile(path, options);

            Bitmap resizedBitmap = null;
            Bitmap rotated = null;
            try
            {
                resizedBitmap = Bitmap.CreateScaledBitmap(myBitmap,
                    (int)resizedWidth, (int)resizedHeight, true);
                rotated = resizedBitmap;
                if (myBitmapRotation != 0)
                {
                    Matrix matrix = new Matrix();
                    // SetRotate replaces the matrix with a pure rotation, which on a new Matrix
                    // matches PostRotate in RotateImage.
                    matrix.SetRotate(myBitmapRotation);
                    rotated = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, matrix, true);
                }
                // Mirroring comes after rotation, so a front-camera shot is first turned upright
                // and then flipped left to right.
                if (isFrontCam)
                {
                    rotated = flip(rotated);//for front camera this solution works
                }
                
                //Save Rotated bitmap
                using (MemoryStream stream = new MemoryStream())
                {
                    rotated.Compress(Bitmap.CompressFormat.Jpeg, 80, stream);
                    imageByteArray = stream.ToArray();
                    stream.Close();
                    stream.Dispose();
                }
            }
            catch (System.Exception e)
            {
                imageByteArray = null;
                Common.PrintMessage("Image scaling failed: " + e.StackTrace);
            }
            finally
            {
                resizedBitmap?.Recycle();
                myBitmap?.Recycle();
                resizedBitmap?.Dispose();
                myBitmap?.Dispose();
                rotated?.Dispose();
                System.GC.Collect();
            }
            return imageByteArray;
        }
        public static int GetRotation(string filePath)
        {
            // Reads the file's EXIF orientation tag; a missing tag defaults to Normal, which gives
            // 0.
            using (var ei = new ExifInterface(filePath))
            {
                var orientation = (Orientation)ei.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Normal);

                switch (orientation)
                {
                    case Orientation.Rotate90:
                        return 90;
                    case Orientation.Rotate180:
                        return 180;
                    case Orientation.Rotate270:
                            return 270;
                    // Mirrored, transposed and undefined orientations also map to 0, so only pure
                    // rotations are corrected.
                    default:
                        return 0;
                }
            }
        }
        public static int GetRotationForNativeCamera(string filePath, bool isFrontCam)
        {
            using (var ei = new ExifInterface(filePath))
            {
                Android.Util.Log.Debug("EXIF value", ei.GetAttribute(ExifInterface.TagOrientation));
                // Compares the raw tag text. The values 6, 8 and 3 are the EXIF codes that
                // GetRotation reads as Rotate90, Rotate270 and Rotate180.
                if (ei.GetAttribute(ExifInterface.TagOrientation).Equals("6"))
                {
                    return 90;
                }
                else if (ei.GetAttribute(ExifInterface.TagOrientation).Equals("8"))
                {
                    return 270; ;
                }
                else if (ei.GetAttribute(ExifInterface.TagOrientation).Equals("3"))
                {
                    return 180;
                }
                else if (ei.GetAttribute(ExifInterface.TagOrientation).Equals("0"))
                {
                    return 90;
                }
                else return 0;
            }
        }
        public static int CalculateInSampleSize(BitmapFactory.Options options, float reqWidth, float reqHeight)
        {
            // Raw height and width of image
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            // Sampling happens only when the image exceeds the target in at least one dimension;
            // otherwise the result is 1, which means a full-size decode.
            if (height > reqHeight || width > reqWidth)
            {
                //inSampleSize should be a power of 2
                int halfHeight = height / 2;
                int halfWidth = width / 2;

                // Doubles the size while both halved dimensions, divided by it, still reach the
                // target, so the decoded bitmap is never smaller than requested. Example: 4000 x
                // 3000 against 1280 x 960 halves to 2000 x 1500, which gives 2; at 2, 1000 < 1280
                // stops the loop and 2 is returned.
                while ((halfHeight / inSampleSize) >= reqHeight && (halfWidth / inSampleSize) >= reqWidth)
                {
                    inSampleSize *= 2;
                }
            }
            return inSampleSize;
        }
        public static async Task CompressImageUsingPicasso(string filePath, bool isFrontCam)
        {
            int imageRotation = 0;
            // The display rotation is the Surface constant 0 to 3, standing for 0, 90, 180 and 270
            // degrees of screen rotation.
            var rotation = (int)((Activity)MainActivity.mainActivity).WindowManager.DefaultDisplay.Rotation;

            // For the front camera the picture turns the same way as the display (1 gives 90). For
            // the back camera quarter turns go the opposite way (1 gives 270, 3 gives 90), and 180
            // is the same for both.
            if (isFrontCam)
            {
                if (rotation == 0)
                    imageRotation = 0;
                else if (rotation == 1)
                    imageRotation = 90;
                else if (rotation == 2)
                    imageRotation = 180;
                else if (rotation == 3)
                    imageRotation = 270;
            }
            else
            {
                if (rotation == 0)
                    imageRotation = 0;
                else if (rotation == 1)
                    imageRotation = 270;
                else if (rotation == 2)
                    imageRotation = 180;
                else if (rotation == 3)
                    imageRotation = 90;
            }
            TargetBitmap bitmapTarget = new TargetBitmap();
            bitmapTarget.isFrontCam = isFrontCam;
            pendingTarget = bitmapTarget;
            try
            {
                filePath = "file://" + filePath;
                Android.Net.Uri uri = Android.Net.Uri.Parse(filePath);
                // Picasso fits the image within 1280 x 1024 while keeping its aspect ratio,
                // rotates it, bypasses the memory cache, and delivers the bitmap to the target
                // asynchronously. The method returns as soon as the request is queued.
                Picasso.Get()
                .Load(uri)
                .Placeholder(Resource.Drawable.white)
                .Resize(1280, 1024)
                .CenterInside()
                .Rotate(imageRotation)
                .NoFade()
                .Error(Resource.Drawable.imagenotfound)
                .MemoryPolicy(MemoryPolicy.NoCache)
                .Into(bitmapTarget);
                return;
            }
            catch (System.Exception e)
            {
                Common.PrintMessage("Image scaling failed: " + e.StackTrace);
                return;
            }
            finally
            {
                System.GC.Collect();
            }
        }
    }
}
