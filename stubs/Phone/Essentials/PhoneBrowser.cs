// The phone's web browser (Xamarin.Essentials.Interfaces.IBrowser): the console phone prints the page it would open.
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Phone
{
    public class PhoneBrowser : IBrowser
    {
        public Task OpenAsync(string uri)
        {
            PhoneConsole.Show($"Browser: {uri}");
            return Task.CompletedTask;
        }

        public Task OpenAsync(Uri uri) => OpenAsync(uri.ToString());

        public Task OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(uri);
    }
}
