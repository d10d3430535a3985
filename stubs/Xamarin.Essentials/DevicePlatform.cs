// Stands for Xamarin.Essentials' DevicePlatform and the static DeviceInfo.Platform: the platform the app runs on.
namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform
    {
        readonly string _name;

        DevicePlatform(string name) => _name = name;

        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);

        public bool Equals(DevicePlatform other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString() => _name ?? "Unknown";
    }

    public static class DeviceInfo
    {
        /// <summary>The console host stands for a phone (iOS); the core treats Unknown as its web build.</summary>
        public static DevicePlatform Platform => DevicePlatform.iOS;
    }
}
