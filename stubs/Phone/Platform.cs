// Console stand-ins for the core's own platform interfaces, which a phone platform implements:
// device security checks, crash log, analytics, NFC card sending, SMS code listener, PDF preview
// and the downloads folder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Services;
using Xamarin.Essentials;

namespace Phone
{
    /// <summary>
    /// Answers the device checks as a normal phone would: not an emulator, not rooted, debug only
    /// while a debugger is attached. The console host was not installed from a store, so
    /// InstalledFromStore is false unless a test's own call sets it.
    /// </summary>
    public class PhoneSecurity : ISecurityService
    {
        public static bool InstalledFromStoreAnswer { get; set; }

        public bool IsRunningOnEmulator() => false;

        public bool InDebugMode() => Debugger.IsAttached;

        public bool IsRooted() => false;

        public bool InstalledFromStore() => InstalledFromStoreAnswer;
    }

    /// <summary>Crash log: exceptions go to the standard error stream.</summary>
    public class PhoneCrashLog : ICrashService
    {
        public void LogException(Exception e) => Console.Error.WriteLine("[crash log] " + e.GetType().Name + ": " + e.Message);
    }

    /// <summary>Analytics: events and screens go to the standard error stream.</summary>
    public class PhoneAnalytics : IAnalyticsService
    {
        public void LogEvent(string name, IDictionary<string, object> parameters) => Console.Error.WriteLine("[analytics] event " + name);

        public void SetCurrentScreen(string screenName, string screenClass) => Console.Error.WriteLine("[analytics] screen " + screenName);

        public void SetUserId(string userId) => Console.Error.WriteLine("[analytics] user " + userId);

        public void SetUserProperty(string name, string value) => Console.Error.WriteLine($"[analytics] {name}={value}");
    }

    /// <summary>
    /// NFC: the phone has NFC on; when the user holds it to a reader, the card data the app
    /// supplies is sent and the app is told the exchange completed. A null function clears it.
    /// </summary>
    public class PhoneNfc : IDigitalCardService
    {
        Action _completed;

        public bool DeviceSupported() => true;

        public bool NfcEnabled() => true;

        public void OpenNfcSettings() => PhoneConsole.Show("opens the NFC settings");

        public void CommunicationCompletedAction(Action action) => _completed = action;

        public async void SendCardFunction(Func<Task<string>> function)
        {
            if (function == null)
            {
                return;
            }
            await PhoneConsole.Ask("Hold the phone to the card reader (press enter to tap)");
            PhoneConsole.Show("NFC sends: " + await function());
            _completed?.Invoke();
        }
    }

    /// <summary>SMS listener: no SMS reaches the console phone, so no code is ever read; the user types it.</summary>
    public class PhoneSmsListener : ISmsListenerService
    {
        public Task<string> GetSmsCode() => new TaskCompletionSource<string>().Task;
    }

    /// <summary>PDF preview: no renderer here, so the preview is the document's own bytes.</summary>
    public class PhonePdfSupport : IPdfSupportService
    {
        public MemoryStream GetImageStream(Stream stream, string fileName, string fullPath)
        {
            var image = new MemoryStream();
            stream.CopyTo(image);
            image.Position = 0;
            return image;
        }
    }

    /// <summary>Downloads: the file is copied into the phone's Downloads folder.</summary>
    public class PhoneDownloads : ILocalFileProvider
    {
        public Task AddToDownloads(FileInfo fileInfo)
        {
            var folder = Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "Downloads")).FullName;
            var target = Path.Combine(folder, fileInfo.Name);
            fileInfo.CopyTo(target, true);
            PhoneConsole.Show("saved to Downloads: " + target);
            return Task.CompletedTask;
        }
    }
}
