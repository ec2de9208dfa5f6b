using System.IO;
using System.Threading.Tasks;

namespace FSMobileApp.Views
{
    public static class ImageConverter
    {
        /// <summary>
        /// Reads the stream from its current position to the end and returns the bytes, for
        /// example a signature image to be sent as base64.
        /// </summary>
        public static async Task<byte[]> ReadFully(this Stream input)
        {
            using (var memoryStream = new MemoryStream())
            {
                await input.CopyToAsync(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
