/*
 * Opens the system chooser for picking images and hands the picked attachments to shared code as a
 * task. PickMediaAsync creates a TaskCompletionSource, starts the chooser from MainActivity and
 * awaits it. The task completes only when an "ImagesSelected" message arrives from App, which the
 * constructor's subscription forwards both to OnMediaPickedCompleted and to the pending task.
 * GetCompressedImage turns one file into a scaled, EXIF-rotated JPEG saved under TempMedia.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Droid.Helpers;
using FSMobileApp.Helpers;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FSMobileApp.Droid.DependencyServices
{
    public class MediaPickerService : IMediaService
    {
        /// <summary>
        /// Holds the task of the pick in progress. Each PickMediaAsync call replaces it, so a
        /// message completes only the latest call.
        /// </summary>
        TaskCompletionSource<IList<Attachment>> mediaPickedTcs;
        private int MultiPickerResultCode = 9793;
        public event EventHandler<Attachment> OnMediaPicked;
        public event EventHandler<IList<Attachment>> OnMediaPickedCompleted;

        public MediaPickerService()
        {
            // All instances subscribe with the same Application.Current object, so removing its
            // earlier subscription first leaves only the newest instance's handler active.
            MessagingCenter.Unsubscribe<App, List<Attachment>>(Xamarin.Forms.Application.Current, "ImagesSelected");
            MessagingCenter.Subscribe<App, List<Attachment>>(Xamarin.Forms.Application.Current, "ImagesSelected", (s, images) =>
            {
                OnMediaPickedCompleted?.Invoke(this, images);
                // TrySetResult ignores a message that arrives after the task has already
                // completed.
                mediaPickedTcs?.TrySetResult(images);
            });
        }
        /// <summary>
        /// Method to clean once completely processed
        /// </summary>
        public void Clean()
        {
            // Deletes the TempMedia folder under the personal folder together with everything
            // inside it, and does nothing if the folder is absent.
            string MediaDirName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "TempMedia");
            if (System.IO.Directory.Exists(MediaDirName))
                System.IO.Directory.Delete(MediaDirName, true);
        }

        public async Task<IList<Attachment>> OpenGallery()
        {
            var images = await PickMediaAsync("image/*", "Select Images", MultiPickerResultCode);
            return images;
        }

        public Attachment GetCompressedImage(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return null;

            var image = ImageHelpers.RotateImage(filePath, 1f);
            var savedPath = ImageHelpers.SaveFile("TempMedia", image, Path.GetFileName(filePath));
            // If scaling fails, RotateImage yields null and SaveFile returns an empty path, so the
            // attachment carries an empty path and name and no bytes.
            return new Attachment { AttachmentPath = savedPath, FileStream = image, Name = Path.GetFileName(savedPath) };
        }

        private async Task<IList<Attachment>> PickMediaAsync(string type, string title, int resultCode)
        {
            mediaPickedTcs = new TaskCompletionSource<IList<Attachment>>();
            
            var imageIntent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
            imageIntent.SetType(type);
            imageIntent.PutExtra(Intent.ExtraAllowMultiple, true);
            imageIntent.SetAction(Intent.ActionGetContent);
            try
            {
                // GetPackageInfo throws when that package is not installed; the catch only logs,
                // and the chooser then opens without being limited to that package.
                MainActivity.Instance.PackageManager.GetPackageInfo("com.android.gallery", 0);
                imageIntent.SetPackage("com.android.gallery");
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Exception in MediaPickerService --> PickMediaAsync --> " +
                                    ex.StackTrace);
            }
            MainActivity.Instance.StartActivityForResult(
            Intent.CreateChooser(imageIntent, title), resultCode);
            var images = await mediaPickedTcs.Task;
            return images;
        }
    }
}
