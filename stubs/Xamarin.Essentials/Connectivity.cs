// Stand-in: the headless host's build of Xamarin.Essentials (only the members this app calls), loaded in place of the package at run time.
// Internet when this machine has a non-loopback interface up, else None; HeadlessDevice.NetworkAccess overrides it.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4,
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => HeadlessDevice.NetworkAccess ?? MachineNetworkAccess();

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        internal static void OnConnectivityChanged(NetworkAccess access) =>
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));

        static NetworkAccess MachineNetworkAccess()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                        n.OperationalStatus == OperationalStatus.Up &&
                        n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    ? NetworkAccess.Internet
                    : NetworkAccess.None;
            }
            catch (NetworkInformationException)
            {
                return NetworkAccess.None;
            }
        }
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        internal ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }
    }
}
