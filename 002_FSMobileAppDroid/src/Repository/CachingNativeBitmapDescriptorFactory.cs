/*
 * Converts Forms GoogleMaps bitmap descriptors to native ones and caches the results by descriptor
 * Id, so the default factory converts each Id only once.
 */
using Android.Gms.Maps.Model;
using System;
using System.Collections.Concurrent;
using Xamarin.Forms.GoogleMaps.Android.Factories;

namespace FSMobileApp.Droid.Repository
{
    public class CachingNativeBitmapDescriptorFactory : IBitmapDescriptorFactory
    {
        public BitmapDescriptor ToNative(Xamarin.Forms.GoogleMaps.BitmapDescriptor descriptor)
        {
            var defaultFactory = DefaultBitmapDescriptorFactory.Instance;

            if (!String.IsNullOrEmpty(descriptor.Id))
            {
                // A later descriptor with a known Id gets the first cached native descriptor even
                // if its image differs. Descriptors without an Id are converted every time.
                var nativeBitmapDescriptor = _cache.GetOrAdd(descriptor.Id, _ =>
                {
                    return defaultFactory.ToNative(descriptor);
                });

                return nativeBitmapDescriptor;
            }
            else
            {
                return defaultFactory.ToNative(descriptor);
            }
        }

        private readonly ConcurrentDictionary<string, BitmapDescriptor> _cache = new ConcurrentDictionary<string, BitmapDescriptor>();
    }
}
