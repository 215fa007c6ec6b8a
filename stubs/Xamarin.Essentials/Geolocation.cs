// Stand-in for the phone's location device, for the console phone. The Xamarin.Essentials package's netstandard
// assembly throws for Geolocation anywhere but on a phone, where the platform's assembly replaces it at run time;
// ConsolePhone replaces it the same way with this assembly, which holds only what TabsPage calls.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Medium
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public static class Geolocation
    {
        // Where the phone is, as the console phone's location command sets it; null until it is set.
        public static Location Current { get; set; }

        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            return Task.Run(() => Current);
        }
    }

    public class FeatureNotSupportedException : Exception
    {
    }

    public class FeatureNotEnabledException : Exception
    {
    }

    public class PermissionException : Exception
    {
    }
}
