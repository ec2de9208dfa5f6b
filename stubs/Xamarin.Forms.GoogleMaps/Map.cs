// Stand-in for the Xamarin.Forms.GoogleMaps package, written from this app's calls in DashboardView:
// the map (x:Name myMap) with Pins and MoveToRegion, Pin, PinType, Position, MapSpan, Distance and
// BitmapDescriptorFactory. A plain Xamarin.Forms view: it keeps its pins and draws no map.
using System.Collections.ObjectModel;
using System.IO;

namespace Xamarin.Forms.GoogleMaps
{
    public class Map : View
    {
        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public void MoveToRegion(MapSpan mapSpan, bool animate = true) { }
    }

    public enum PinType { Place }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public BitmapDescriptor Icon { get; set; }
    }

    public struct Position
    {
        public Position(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        public static Distance FromMiles(double miles) => new Distance();
    }

    public sealed class MapSpan
    {
        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan();
    }

    /// <summary>A pin's icon; nothing is drawn, so it carries nothing.</summary>
    public sealed class BitmapDescriptor { }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker(Color color) => new BitmapDescriptor();
        public static BitmapDescriptor FromStream(Stream stream) => new BitmapDescriptor();
    }
}
