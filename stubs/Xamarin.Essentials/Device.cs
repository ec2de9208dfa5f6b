// Stand-in: the headless host's build of Xamarin.Essentials (only the members this app calls), loaded in place of the package at run time.
// A fixed phone-sized display, a platform named "Headless", and a main thread that is whichever thread asks.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static DevicePlatform Platform { get; } = new DevicePlatform("Headless");
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        internal DevicePlatform(string name) => this.name = name;

        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");

        public static DevicePlatform macOS { get; } = new DevicePlatform("macOS");

        public bool Equals(DevicePlatform other) => string.Equals(name, other.name, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name == null ? 0 : name.GetHashCode();

        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 1920, 2.75);
    }

    public readonly struct DisplayInfo
    {
        internal DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            action();
        }
    }
}
