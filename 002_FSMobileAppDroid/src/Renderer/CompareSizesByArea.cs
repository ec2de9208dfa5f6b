using System;
using Android.Runtime;
using Java.Lang;
using Java.Util;

namespace FSMobileApp.Droid.Renderer
{
    // Compares two {@code Size}s based on their areas.
    public class CompareSizesByArea : Java.Lang.Object, Java.Util.IComparator
    {
        /// <summary>
        /// Orders sizes by width × height. For example, 1920×1080 (2073600) sorts after 1280×720
        /// (921600). Both arguments must be Android.Util.Size.
        /// </summary>
        public int Compare(Java.Lang.Object lhs, Java.Lang.Object rhs)
        {
            // We cast here to ensure the multiplications won't overflow
            Android.Util.Size lhsSize = (Android.Util.Size)lhs;
            Android.Util.Size rhsSize = (Android.Util.Size)rhs;

            return Long.Signum((long)lhsSize.Width * lhsSize.Height - (long)rhsSize.Width * rhsSize.Height);
        }
    }
}
