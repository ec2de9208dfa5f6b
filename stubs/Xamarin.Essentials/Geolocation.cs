// Stand-in: the headless host's build of Xamarin.Essentials (only the members this app calls), loaded in place of the package at run time.
// This machine has no position fix and no geocoder: no last known location, no geocoding results.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Altitude { get; set; }

        /// <summary>Great-circle (haversine) distance on a sphere of the mean Earth radius, 6371 km.</summary>
        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            double Rad(double degrees) => degrees * Math.PI / 180.0;
            var dLat = Rad(latitudeEnd - latitudeStart);
            var dLon = Rad(longitudeEnd - longitudeStart);
            var a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Rad(latitudeStart)) * Math.Cos(Rad(latitudeEnd)) * Math.Pow(Math.Sin(dLon / 2), 2);
            var km = 6371.0 * 2 * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
            switch (units)
            {
                case DistanceUnits.Kilometers: return km;
                case DistanceUnits.Miles: return km / 1.609344;
                default: throw new ArgumentOutOfRangeException(nameof(units));
            }
        }
    }

    public enum DistanceUnits
    {
        Kilometers = 0,
        Miles = 1,
    }

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult<Location>(null);
    }

    public static class Geocoding
    {
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            return Task.FromResult<IEnumerable<Location>>(Array.Empty<Location>());
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }

        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException() { }

        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }
}
