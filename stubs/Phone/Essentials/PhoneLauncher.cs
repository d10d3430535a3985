// The phone's app launcher (Xamarin.Essentials.Interfaces.ILauncher): the console phone has a browser, a dialer and a
// mail app, so it can open http, https, tel and mailto links; it prints what it would open.
using System;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Phone
{
    public class PhoneLauncher : ILauncher
    {
        public Task<bool> CanOpenAsync(string uri) => Uri.TryCreate(uri, UriKind.Absolute, out var parsed) ? CanOpenAsync(parsed) : Task.FromResult(false);

        public Task<bool> CanOpenAsync(Uri uri) => Xamarin.Essentials.Launcher.CanOpenAsync(uri);

        public Task OpenAsync(string uri)
        {
            PhoneConsole.Show($"Open: {uri}");
            return Task.CompletedTask;
        }

        public Task OpenAsync(Uri uri) => OpenAsync(uri.ToString());
    }
}
