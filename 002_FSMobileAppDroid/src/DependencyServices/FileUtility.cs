/*
 * Platform file helpers for the shared code. SaveFile and DeleteDirectory work on a named folder
 * under the MyDocuments special folder, and ResizeImage writes a scaled-down copy of an image to a
 * target path. OpenDocument hands an existing file to another installed app through a FileProvider
 * content uri, with a MIME type picked from the extension. Write failures in SaveFile and open
 * failures in OpenDocument are caught and reported by a log line or a toast.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using Android.Widget;
using FSMobileApp.Droid.DependencyServices;
using FSMobileApp.Helpers;
using EvleLio.Utils;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.IO;
using Xamarin.Forms;
using Path = System.IO.Path;

[assembly: Dependency(typeof(FileUtility))]
namespace FSMobileApp.Droid.DependencyServices
{
    public class FileUtility : IFileUtility
    {
        public string SaveFile(string folderName, string fileName, byte[] imageStream)
        {
            // Stays null unless the write succeeds, so a null return tells the caller the file was
            // not saved.
            string _filePath = null;
            string _folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), folderName);
            // Directory creation sits outside the try, so a failure there throws to the caller
            // instead of returning null.
            if (!Directory.Exists(_folder))
            {
                Directory.CreateDirectory(_folder);
            }

            string _file = Path.Combine(_folder, fileName);
            try
            {
                File.WriteAllBytes(_file, imageStream);
                _filePath = _file;
            }
            catch (Exception ex)
            {
                Common.PrintMessage("Android>>FileUtility>>SaveFile: " + ex.Message);
            }
            return _filePath;
        }

        public void DeleteDirectory(string folderName)
        {
            string _folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), folderName);
            // Deletes recursively with all contents; a missing folder is a no-op.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }
        public void ResizeImage(string sourceFile, string targetFile, float maxWidth, float maxHeight)
        {
            // An existing target is kept as is, so a later call with different limits does not
            // rescale it; a missing source does nothing and logs nothing.
            if (File.Exists(targetFile)) return;
            if (File.Exists(sourceFile))
            {
                BitmapFactory.Options options = new BitmapFactory.Options() { InJustDecodeBounds = false, InPurgeable = true };
                using (Bitmap original = BitmapFactory.DecodeFile(sourceFile, options))
                {
                    if (original != null)
                    {
                        // Width and height are stored in the Size in their natural order.
                        Xamarin.Forms.Size sizeOriginal = new Xamarin.Forms.Size((int)original.GetBitmapInfo().Width, (int)original.GetBitmapInfo().Height);
                        // The smaller of the two ratios keeps the aspect ratio while fitting both
                        // limits; e.g. 4000 x 3000 with limits 1024 x 1024 gives min(0.256, 0.341)
                        // = 0.256 and a 1024 x 768 result.
                        double ratio = Math.Min(maxWidth / sizeOriginal.Width, maxHeight / sizeOriginal.Height);
                        string dir = Path.GetDirectoryName(targetFile);
                        if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                        // Ratios above 0.9 copy the file unchanged, so images smaller than the
                        // limits are never enlarged, and those up to about 11% over them are kept
                        // at full size.
                        if (ratio > 0.9)
                        {
                            File.Copy(sourceFile, targetFile);
                        }
                        else
                        {
                            int targetHeight = (int)(ratio * sizeOriginal.Height);
                            int targetWidth = (int)(ratio * sizeOriginal.Width);
                            using (Bitmap scaled = Bitmap.CreateScaledBitmap(original, targetWidth, targetHeight, true))
                            {
                                using (Stream stream = File.Create(targetFile))
                                {
                                    // The target's extension, not the source format, picks the
                                    // encoder: a name ending in png in any case gives lossless
                                    // PNG, and anything else gives JPEG at quality 95.
                                    if (targetFile.ToLower().EndsWith("png", System.StringComparison.OrdinalIgnoreCase))
                                    {
                                        scaled.Compress(Bitmap.CompressFormat.Png, 100, stream);
                                    }
                                    else
                                    {
                                        scaled.Compress(Bitmap.CompressFormat.Jpeg, 95, stream);
                                    }
                                }
                                // Recycle releases the bitmap's native pixel memory before the
                                // using block disposes it.
                                scaled.Recycle();
                            }
                        }
                        original.Recycle();
                    }
                    else
                    {
                        // DecodeFile returned null, e.g. for a file that is not a decodable image.
                        Common.PrintMessage("Image scaling failed: " + sourceFile);
                    }
                }
            }
        }

        // For external file access
        /// <summary>
        /// Opens a file in phone and shows it using other app installed. IF not shows a message that needs other app
        /// </summary>
        /// <param name="name">File/ url of file</param>
        public void OpenDocument(string name)
        {
            string file = name;
            Permission permisionCheck = ContextCompat.CheckSelfPermission(Xamarin.Forms.Forms.Context, Android.Manifest.Permission.WriteExternalStorage);
            // Without write permission the method only requests it, with request code 1, and
            // returns; the file is not opened, so the caller has to try again after the grant.
            if (permisionCheck == Android.Content.PM.Permission.Denied)
            {
                ActivityCompat.RequestPermissions(MainActivity.mainActivity, new String[] { Android.Manifest.Permission.WriteExternalStorage }, 1);
            }
            else
            {
                // A missing file ends the method silently with no toast.
                if (System.IO.File.Exists(file))
                {
                    byte[] fileBytes = System.IO.File.ReadAllBytes(file);
                    System.IO.File.WriteAllBytes(file, fileBytes);
                    Java.IO.File f = new Java.IO.File(file);
                    f.SetReadable(true);
                    String type = "";
                    string extension = Path.GetExtension(name);
                    if (extension.ToString().Contains(".doc") || extension.ToString().Contains(".docx"))
                    {
                        type = "application/msword";
                    }
                    else if (extension.ToString().Contains(".pdf"))
                    {
                        type = "application/pdf";
                    }
                    else if (extension.ToString().Contains(".ppt") || extension.ToString().Contains(".pptx"))
                    {
                        type = "application/vnd.ms-powerpoint";
                    }
                    else if (extension.ToString().Contains(".xls") || extension.ToString().Contains(".xlsx"))
                    {
                        type = "application/vnd.ms-excel";
                    }
                    else if (extension.ToString().Contains(".rtf"))
                    {
                        type = "application/rtf";
                    }
                    else if (extension.ToString().Contains(".wav") || extension.ToString().Contains(".mp3"))
                    {
                        type = "audio/x-wav";
                    }
                    else if (extension.ToString().Contains(".gif"))
                    {
                        type = "image/gif";
                    }
                    else if (extension.ToString().Contains(".jpg") || extension.ToString().Contains(".jpeg") || extension.ToString().Contains(".png"))
                    {
                        type = "image/jpeg";
                    }
                    else if (extension.ToString().Contains(".txt"))
                    {
                        type = "text/plain";
                    }
                    else if (extension.ToString().Contains(".3gp") || extension.ToString().Contains(".mpg") || extension.ToString().Contains(".mpeg") || extension.ToString().Contains(".mpe") || extension.ToString().Contains(".mp4") || extension.ToString().Contains(".avi"))
                    {
                        type = "video/*";
                    }
                    else if (extension.ToString().Contains(".zip") || extension.ToString().Contains(".rar"))
                    {
                        type = "application/zip";
                    }
                    else
                    {
                        // A wildcard type lets the system offer any app that accepts the uri.
                        type = "*/*";
                    }

                    try
                    {
                        // The authority is the package name plus .fileprovider and has to match a
                        // provider declared in the manifest whose paths cover this file; otherwise
                        // GetUriForFile throws and the catch below shows the toast.
                        Android.Net.Uri path = FileProvider.GetUriForFile(Xamarin.Forms.Forms.Context, Xamarin.Forms.Forms.Context.PackageName + ".fileprovider", f);

                        Intent intent = new Intent(Intent.ActionView);
                        intent.SetDataAndType(path, type);
                        // GrantReadUriPermission lets the receiving app read the content uri;
                        // NewTask and NewDocument open the viewer in its own task.
                        intent.SetFlags(ActivityFlags.NewDocument | ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);
                        Xamarin.Forms.Forms.Context.StartActivity(intent);
                    }
                    catch (Exception ex)
                    {
                        // Also reached when no installed app handles the intent, since
                        // StartActivity then throws ActivityNotFoundException.
                        Toast.MakeText(Xamarin.Forms.Forms.Context, "Can't open the file. No Application available", ToastLength.Short).Show();
                    }
                }
            }
            return;
        }
    }
}
