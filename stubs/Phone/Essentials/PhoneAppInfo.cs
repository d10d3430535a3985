// The app's information (Xamarin.Essentials.Interfaces.IAppInfo): version and build of the program that runs it
// (the entry assembly): VersionString is "major.minor.build", BuildString the revision.
using System;
using System.Reflection;
using Xamarin.Essentials.Interfaces;

namespace Phone
{
    public class PhoneAppInfo : IAppInfo
    {
        static Version AssemblyVersion => (Assembly.GetEntryAssembly() ?? typeof(PhoneAppInfo).Assembly).GetName().Version ?? new Version(1, 0, 0, 0);

        public string VersionString => $"{AssemblyVersion.Major}.{AssemblyVersion.Minor}.{Math.Max(AssemblyVersion.Build, 0)}";

        public string BuildString => Math.Max(AssemblyVersion.Revision, 0).ToString();
    }
}
