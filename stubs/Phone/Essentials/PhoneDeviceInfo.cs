// The phone's device information (Xamarin.Essentials.Interfaces.IDeviceInfo), read from this machine. The console
// host is neither iOS nor Android, so Platform is Unknown, which the core treats as "not a real device".
using System;
using System.Runtime.InteropServices;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Phone
{
    public class PhoneDeviceInfo : IDeviceInfo
    {
        public DevicePlatform Platform => DevicePlatform.Unknown;

        public Version Version => Environment.OSVersion.Version;

        public string VersionString => Environment.OSVersion.Version.ToString();

        public string Model => Environment.MachineName;

        public string Manufacturer => RuntimeInformation.OSDescription;
    }
}
