// Stand-in for the SignaturePad.Forms package, written from this app's calls: SignaturePadView
// with its StrokeCompleted event, Points, Clear() and GetImageStreamAsync(SignatureImageFormat.Png
// [, bool]). There is no touch input here, so a host or test draws with AddStroke; the image is a
// real PNG (black strokes on white) rendered from the points.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat { Png }

    public class SignaturePadView : View
    {
        private readonly List<Point[]> strokes = new List<Point[]>();

        /// <summary>Raised after each stroke (the views' handlers take (object sender, EventArgs)).</summary>
        public event EventHandler StrokeCompleted;

        /// <summary>The strokes drawn so far, in order.</summary>
        public IEnumerable<IEnumerable<Point>> Strokes { get { lock (strokes) return strokes.ToArray(); } }

        /// <summary>All points of all strokes; empty when nothing is drawn.</summary>
        public IEnumerable<Point> Points => Strokes.SelectMany(s => s).ToArray();

        public bool IsBlank { get { lock (strokes) return strokes.Count == 0; } }

        /// <summary>Draws one stroke, as a finger would, and raises StrokeCompleted.</summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            var stroke = points?.ToArray() ?? new Point[0];
            if (stroke.Length == 0)
                return;
            lock (strokes) strokes.Add(stroke);
            StrokeCompleted?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            lock (strokes) strokes.Clear();
        }

        /// <summary>
        /// A PNG of the strokes, or null when the pad is blank. With shouldCrop the image is the
        /// strokes' bounds plus a margin; without it, the view's size when it has one.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop = true)
        {
            Point[][] snapshot;
            lock (strokes) snapshot = strokes.ToArray();
            if (snapshot.Length == 0)
                return Task.FromResult<Stream>(null);
            return Task.FromResult<Stream>(new MemoryStream(SignatureRenderer.RenderPng(snapshot, shouldCrop ? Size.Zero : new Size(Width, Height))));
        }
    }
}
