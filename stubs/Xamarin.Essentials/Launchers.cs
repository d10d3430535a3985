// Stands for Xamarin.Essentials' Browser, Email, PhoneDialer, Clipboard, Launcher, AppInfo, Vibration and MainThread
// statics. The console phone prints what the phone would open or do.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred
    }

    public enum EmailBodyFormat
    {
        PlainText
    }

    public class EmailMessage
    {
        public List<string> To { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public EmailBodyFormat BodyFormat { get; set; }

        /// <summary>The message as the phone's mail app shows it.</summary>
        public override string ToString() =>
            $"to {string.Join(", ", To ?? new List<string>())}, subject \"{Subject}\"" + (string.IsNullOrEmpty(Body) ? "" : "\n" + Body);
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            PhoneScreen.Show($"Browser: {uri}");
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri) => OpenAsync(uri.ToString());
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            PhoneScreen.Show($"Mail: new message {message}");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number) => PhoneScreen.Show($"Dialer: {number}");
    }

    public static class Clipboard
    {
        static string _text;

        public static Task SetTextAsync(string text)
        {
            _text = text;
            PhoneScreen.Show($"Copied to clipboard: {_text}");
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        /// <summary>The schemes the phone's own apps open: browser, dialer and mail.</summary>
        static readonly string[] Schemes = { "http", "https", "tel", "mailto" };

        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri.IsAbsoluteUri && Array.IndexOf(Schemes, uri.Scheme.ToLowerInvariant()) >= 0);

        public static Task OpenAsync(Uri uri)
        {
            PhoneScreen.Show($"Open: {uri}");
            return Task.CompletedTask;
        }
    }

    public static class AppInfo
    {
        public static void ShowSettingsUI() => PhoneScreen.Show("Settings: this app's permissions");
    }

    public static class Vibration
    {
        public static void Vibrate(TimeSpan duration) => PhoneScreen.Show($"Vibrates for {duration.TotalMilliseconds:0} ms");
    }

    public static class MainThread
    {
        /// <summary>Posts to the current synchronization context if there is one, else runs the action now.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            var context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }
    }

    /// <summary>Prints what the phone shows, in the same format as Phone.PhoneConsole.Show.</summary>
    static class PhoneScreen
    {
        public static void Show(string text) => Console.Out.WriteLine("[phone] " + text);
    }
}
