// The phone's device information (Xamarin.Essentials.Interfaces.IDeviceInfo). The console host stands for a phone,
// so it reports a phone platform (iOS); the core treats Unknown as its web build. The rest is read from this machine.
using System;
using System.Runtime.InteropServices;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Phone
{
    public class PhoneDeviceInfo : IDeviceInfo
    {
        public DevicePlatform Platform => DevicePlatform.iOS;

        public Version Version => Environment.OSVersion.Version;

        public string VersionString => Environment.OSVersion.Version.ToString();

        public string Model => Environment.MachineName;

        public string Manufacturer => RuntimeInformation.OSDescription;
    }
}
