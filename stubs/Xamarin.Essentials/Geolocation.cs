// Stands for Xamarin.Essentials' Location, Geolocation and related types. The device's position is the
// environment variable DEVICE_LOCATION ("lat,long", invariant culture); without it the phone has no fix and
// both reads return null, as a phone without a fix does.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum DistanceUnits
    {
        Kilometers
    }

    public enum GeolocationAccuracy
    {
        Medium
    }

    public class Location
    {
        const double EarthRadiusKilometers = 6371.0;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>When the fix was taken.</summary>
        public DateTimeOffset Timestamp { get; }

        /// <summary>Great-circle (haversine) distance between the two points, in kilometres (the only unit the core asks for).</summary>
        public static double CalculateDistance(double latitudeStart, double longitudeStart, Location locationEnd, DistanceUnits units)
        {
            double Radians(double degrees) => degrees * Math.PI / 180.0;

            var dLat = Radians(locationEnd.Latitude - latitudeStart);
            var dLon = Radians(locationEnd.Longitude - longitudeStart);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(Radians(latitudeStart)) * Math.Cos(Radians(locationEnd.Latitude)) *
                    Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadiusKilometers * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }

    public class GeolocationRequest
    {
        /// <summary>The console phone's fix does not depend on the accuracy or the timeout asked for.</summary>
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
        }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(DeviceLocation());

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(DeviceLocation());

        static Location DeviceLocation()
        {
            var parts = Environment.GetEnvironmentVariable("DEVICE_LOCATION")?.Split(',');
            if (parts?.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            {
                return new Location(latitude, longitude);
            }
            return null;
        }
    }

    // Thrown by a phone's location services; the core catches them.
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
