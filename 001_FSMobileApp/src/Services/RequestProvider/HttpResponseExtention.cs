/*
 * Reads an HTTP response body as text, decompressing it first when the Content-Encoding header
 * names gzip or deflate.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;

namespace FSMobileApp.Services.RequestProvider
{
    public static class HttpResponseExtention
    {
        public static async Task<String> Decompress(this HttpResponseMessage response)
        {
            String content = String.Empty;
            // gzip is tested first, so a header that lists both gets only gzip decompression. The
            // decompressed bytes are buffered whole in memory before decoding.
            if (response.Content.Headers.ContentEncoding.Contains("gzip"))
            {
                using (Stream str = await response.Content.ReadAsStreamAsync())
                using (MemoryStream ms = new MemoryStream())
                using (GZipStream stream = new GZipStream(str, CompressionMode.Decompress))
                {
                    await stream.CopyToAsync(ms);
                    // The bytes are decoded with Encoding.Default, not the charset from
                    // Content-Type, while the uncompressed branch leaves decoding to
                    // ReadAsStringAsync.
                    content = System.Text.Encoding.Default.GetString(ms.ToArray());
                }
            }
            else if (response.Content.Headers.ContentEncoding.Contains("deflate"))
            {
                using (Stream str = await response.Content.ReadAsStreamAsync())
                using (MemoryStream ms = new MemoryStream())
                using (DeflateStream stream = new DeflateStream(str, CompressionMode.Decompress))
                {
                    await stream.CopyToAsync(ms);
                    content = System.Text.Encoding.Default.GetString(ms.ToArray());
                }
            }
            else
                content = await response.Content.ReadAsStringAsync();

            return content;
        }
    }
}
