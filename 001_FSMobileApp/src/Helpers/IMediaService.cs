using FSMobileApp.Models.Ticket;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FSMobileApp.Helpers
{
    /// <summary>
    /// Interface to perform operation related to Xamarin Essentials native plugins media picked.
    /// Native picked media has to be return as Attachment object using OnMediaPicked event.
    /// </summary>
    public interface IMediaService
    {
        /// <summary>
        /// Open native image gallery.
        /// </summary>
        /// <returns>Returns list of media file selected by user.</returns>
        Task<IList<Attachment>> OpenGallery();

        /// <summary>
        /// Carries a single picked Attachment.
        /// </summary>
        event EventHandler<Attachment> OnMediaPicked;

        /// <summary>
        /// Carries the picked attachments as one list, unlike OnMediaPicked, which carries them
        /// singly.
        /// </summary>
        event EventHandler<IList<Attachment>> OnMediaPickedCompleted;

        /// <summary>
        /// Get compressed image of provided original image media file path. Compression operation is performed depending on the device platform.
        /// </summary>
        /// <param name="filePath">Image media file path.</param>
        /// <returns>Compressed image of provided original image media file path.</returns>
        Attachment GetCompressedImage(string filePath);

        /// <summary>
        /// Clean additional native content related to underlying native media picker.
        /// </summary>
        void Clean();
    }
}
