/*
 * Enums for media kind, file picker source and image crop variant; the picker and crop enums start
 * at one and carry Description texts, so their default value of zero matches no member, while
 * MediaFileType starts at zero.
 */
using FSMobileApp.Models.Ticket;
using FSMobileApp.Views;
using Xamarin.Forms;

namespace FSMobileApp.ViewModels.Base
{
    public enum MediaFileType
    {
        Image,
        Video
    }

    public enum FilePickerOption
    {
        [System.ComponentModel.Description("None")]
        None = 1,

        [System.ComponentModel.Description("Document")]
        Document = 2,

        [System.ComponentModel.Description("Gallery")]
        Gallery = 3,

        [System.ComponentModel.Description("Take Picture")]
        TakePicture = 4
    }

    public enum ImageCroppedType
    {
        [System.ComponentModel.Description("Thumbnail")]
        Thumbnail = 1,

        [System.ComponentModel.Description("Original")]
        Original = 2,

        [System.ComponentModel.Description("Compressed")]
        Compressed = 3,
    }
}
