// Stand-in for the SignaturePad.Forms package's image export, written for this app's calls to
// GetImageStreamAsync: draws the strokes into an 8-bit grayscale bitmap and encodes it as PNG
// (zlib stream over System.IO.Compression's deflate, CRC-32 and Adler-32 written here).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    internal static class SignatureRenderer
    {
        /// <summary>
        /// The pen is always 3 pixels wide, black on a white ground, whatever stroke width and
        /// colours the pad has; the package draws with the pad's own settings.
        /// </summary>
        private const int Pen = 3, Margin = 5, MaxSide = 4096;

        /// <summary>viewSize empty or unset: crop to the strokes; else the image covers 0..viewSize.</summary>
        public static byte[] RenderPng(Point[][] strokes, Size viewSize)
        {
            var all = strokes.SelectMany(s => s).ToArray();
            double minX, minY, maxX, maxY;
            if (viewSize.Width > 0 && viewSize.Height > 0)
            {
                minX = 0; minY = 0; maxX = viewSize.Width; maxY = viewSize.Height;
            }
            else
            {
                minX = all.Min(p => p.X) - Margin; minY = all.Min(p => p.Y) - Margin;
                maxX = all.Max(p => p.X) + Margin; maxY = all.Max(p => p.Y) + Margin;
            }
            int w = Math.Max(1, Math.Min(MaxSide, (int)Math.Ceiling(maxX - minX)));
            int h = Math.Max(1, Math.Min(MaxSide, (int)Math.Ceiling(maxY - minY)));
            var pixels = new byte[w * h];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = 255;

            foreach (var stroke in strokes)
                for (int i = 0; i < stroke.Length; i++)
                {
                    var a = stroke[Math.Max(0, i - 1)];
                    var b = stroke[i];
                    Line(pixels, w, h, (int)Math.Round(a.X - minX), (int)Math.Round(a.Y - minY), (int)Math.Round(b.X - minX), (int)Math.Round(b.Y - minY));
                }
            return EncodePng(pixels, w, h);
        }

        private static void Line(byte[] px, int w, int h, int x0, int y0, int x1, int y1)
        {
            int dx = Math.Abs(x1 - x0), dy = -Math.Abs(y1 - y0), sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1, err = dx + dy;
            while (true)
            {
                for (int oy = -Pen / 2; oy <= Pen / 2; oy++)
                    for (int ox = -Pen / 2; ox <= Pen / 2; ox++)
                    {
                        int x = x0 + ox, y = y0 + oy;
                        if (x >= 0 && y >= 0 && x < w && y < h) px[y * w + x] = 0;
                    }
                if (x0 == x1 && y0 == y1) break;
                int e2 = 2 * err;
                if (e2 >= dy) { err += dy; x0 += sx; }
                if (e2 <= dx) { err += dx; y0 += sy; }
            }
        }

        private static byte[] EncodePng(byte[] px, int w, int h)
        {
            var raw = new byte[(w + 1) * h]; // each row: filter byte 0, then the gray values
            for (int y = 0; y < h; y++) Buffer.BlockCopy(px, y * w, raw, y * (w + 1) + 1, w);

            var z = new MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x9C);
            using (var d = new DeflateStream(z, CompressionLevel.Optimal, true)) d.Write(raw, 0, raw.Length);
            uint a = 1, b = 0;
            foreach (var v in raw) { a = (a + v) % 65521; b = (b + a) % 65521; }
            WriteBE(z, (b << 16) | a);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new MemoryStream();
            WriteBE(ihdr, (uint)w); WriteBE(ihdr, (uint)h);
            ihdr.Write(new byte[] { 8, 0, 0, 0, 0 }, 0, 5); // 8-bit, grayscale, deflate, no filter set, no interlace
            Chunk(png, "IHDR", ihdr.ToArray());
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var t = Encoding.ASCII.GetBytes(type);
            WriteBE(s, (uint)data.Length);
            s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            uint c = 0xFFFFFFFF;
            foreach (var v in t.Concat(data))
            {
                c ^= v;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            WriteBE(s, c ^ 0xFFFFFFFF);
        }

        private static void WriteBE(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }
    }
}
