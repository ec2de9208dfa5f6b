/*
 * Pairs a Xamarin.Forms image source for display with an Attachment from the ticket models.
 */
using FSMobileApp.Models.Ticket;

namespace FSMobileApp.Models.Camera
{
    public class ImageModel
    {

        public Xamarin.Forms.ImageSource ImageSource { get; set; }

        public Attachment Attachment { get; set; }

    }
}
