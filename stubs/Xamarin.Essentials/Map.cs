// Stands for Xamarin.Essentials' Map: opening the maps app at a place. The console phone prints the request.
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NavigationMode
    {
        Default
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }

        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            var place = string.Format(CultureInfo.InvariantCulture, "{0},{1}", location.Latitude, location.Longitude);
            PhoneScreen.Show($"Maps: directions to {options?.Name} ({place})");
            return Task.CompletedTask;
        }
    }
}
