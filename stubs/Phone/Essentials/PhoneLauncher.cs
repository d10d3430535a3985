// The phone's app launcher (Xamarin.Essentials.Interfaces.ILauncher): the console phone has a browser, a dialer and a
// mail app, so it can open http, https, tel and mailto links; it prints what it would open. A link in the app's own
// scheme is handed back to the app, as the phone does for the scheme an app registers.
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using MvvmCross;
using MvvmCross.Navigation;
using Xamarin.Essentials.Interfaces;

namespace Phone
{
    public class PhoneLauncher : ILauncher
    {
        public Task<bool> CanOpenAsync(string uri) => Uri.TryCreate(uri, UriKind.Absolute, out var parsed) ? CanOpenAsync(parsed) : Task.FromResult(false);

        public Task<bool> CanOpenAsync(Uri uri) => uri.Scheme == FundConfiguration.DeepLinkUrlScheme ? Task.FromResult(true) : Xamarin.Essentials.Launcher.CanOpenAsync(uri);

        public Task OpenAsync(string uri)
        {
            PhoneConsole.Show($"Open: {uri}");
            if (uri.StartsWith(FundConfiguration.DeepLinkUrlScheme + "://"))
            {
                return Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate(uri);
            }
            return Task.CompletedTask;
        }

        public Task OpenAsync(Uri uri) => OpenAsync(uri.ToString());
    }
}
