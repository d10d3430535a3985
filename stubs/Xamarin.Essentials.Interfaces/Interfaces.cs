// Stands for the Xamarin.Essentials.Interfaces library: the injectable interfaces, with the members the core calls.
// The phone stand-in (stubs/Phone/Essentials) implements them.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials.Interfaces
{
    /// <summary>
    /// Unlike Xamarin.Essentials' IPreferences, there are no double, float or DateTime overloads
    /// and no ContainsKey, Remove or Clear.
    /// </summary>
    public interface IPreferences
    {
        string Get(string key, string defaultValue);
        bool Get(string key, bool defaultValue);
        int Get(string key, int defaultValue);
        long Get(string key, long defaultValue);

        void Set(string key, string value);
        void Set(string key, bool value);
        void Set(string key, int value);
        void Set(string key, long value);
    }

    /// <summary>
    /// Unlike the library's interface, there is no Remove or RemoveAll.
    /// </summary>
    public interface ISecureStorage
    {
        Task<string> GetAsync(string key);
        Task SetAsync(string key, string value);
    }

    public interface IDeviceInfo
    {
        DevicePlatform Platform { get; }
        Version Version { get; }
        string VersionString { get; }
        string Model { get; }
        string Manufacturer { get; }
    }

    public interface IAppInfo
    {
        string VersionString { get; }
        string BuildString { get; }
    }

    /// <summary>
    /// The library's first-launch checks, previous and first-installed versions, and history lists
    /// are absent here.
    /// </summary>
    public interface IVersionTracking
    {
        void Track();
        string CurrentVersion { get; }
        string CurrentBuild { get; }
    }

    public interface IConnectivity
    {
        NetworkAccess NetworkAccess { get; }
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : Permissions.BasePermission, new();
        Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : Permissions.BasePermission, new();
    }

    public interface IBrowser
    {
        Task OpenAsync(string uri);
        Task OpenAsync(Uri uri);
        Task OpenAsync(string uri, BrowserLaunchMode launchMode);
    }

    public interface IEmail
    {
        Task ComposeAsync(EmailMessage message);
    }

    public interface IPhoneDialer
    {
        void Open(string number);
    }

    public interface IClipboard
    {
        Task SetTextAsync(string text);
    }

    public interface ILauncher
    {
        Task<bool> CanOpenAsync(string uri);
        Task<bool> CanOpenAsync(Uri uri);
        Task OpenAsync(string uri);
        Task OpenAsync(Uri uri);
    }

    public interface IFilePicker
    {
        Task<FileResult> PickAsync(PickOptions options);
    }

    public interface IMediaPicker
    {
        Task<FileResult> PickPhotoAsync();
    }
}
