using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;

namespace FSMobileApp.Views
{
    public partial class DashboardView : BaseView
    {
        private async void UpdateCurrentLocationOnMap()
        {
            try
            {
                // Uses a cached fix without requesting a new one; null when none exists, leaving
                // the map unchanged.
                var location = await Geolocation.GetLastKnownLocationAsync();
                if (location != null)
                {
                    var setPosition = new Position(location.Latitude, location.Longitude);
                    // Skipped while the map is null; animates to a one-mile radius.
                    myMap?.MoveToRegion(MapSpan.FromCenterAndRadius(setPosition, Distance.FromMiles(1)), true);
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                LoggerService.ACTrackError(fnsEx, new Dictionary<string, string> { { "Method", "DashboardView >> UpdateCurrentLocationOnMap" } });
            }
            catch (FeatureNotEnabledException fneEx)
            {
                LoggerService.ACTrackError(fneEx, new Dictionary<string, string> { { "Method", "DashboardView >> UpdateCurrentLocationOnMap" } });
            }
            catch (PermissionException pEx)
            {
                LoggerService.ACTrackError(pEx, new Dictionary<string, string> { { "Method", "DashboardView >> UpdateCurrentLocationOnMap" } });
            }
            catch (Exception ex)
            {
                // Async void gives callers no task to observe, so this catch-all keeps any other
                // failure from escaping onto the UI thread.
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "DashboardView >> UpdateCurrentLocationOnMap" } });
            }
        }
    }
}
