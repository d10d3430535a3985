using System;
using System.IO;
using System.Linq;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Host;
using MvvmCross;
using MvvmCross.ViewModels;
using Phone;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<ApiStandIn>
    {
    }

    /// <summary>
    /// A fresh phone: its own storage folder, the host's setup against the API stand-in, and the
    /// test's own answer to the store check, so the test begins behind it.
    /// </summary>
    public sealed class TestPhone
    {
        public ConsoleHost Host { get; } = new ConsoleHost();

        readonly ApiStandIn _api;

        public TestPhone(ApiStandIn api, Action<IUserSettings> before = null, string storage = null)
        {
            _api = api;
            Setup(Host, api, storage);
            PhoneSecurity.InstalledFromStoreAnswer = true;
            if (before != null)
            {
                Host.Ui.Invoke(() => before(Mvx.IoCProvider.Resolve<IUserSettings>())).Wait();
            }
            Host.Start();
        }

        /// <summary>A new phone signed in as the seeded family's policy holder, on the dashboard.</summary>
        public static TestPhone SignedIn(ApiStandIn api) => new TestPhone(api).Type("CloseCommand", "SignInCommand",
            "Username = 10000001", "Password = Family#2024", "SignInCommand", "CancelCommand", "PersonSelectedCommand 1");

        public IMvxViewModel Top => Host.Presenter.Top;

        /// <summary>The app started again on the same phone: its storage kept.</summary>
        public TestPhone Restart(Action<IUserSettings> before = null) => new TestPhone(_api, before, Environment.GetEnvironmentVariable("APP_DATA_DIR"));

        /// <summary>The host's setup for a new phone (its own storage folder, unless given), and the API stand-in.</summary>
        public static void Setup(ConsoleHost host, ApiStandIn api, string storage = null)
        {
            Environment.SetEnvironmentVariable("APP_DATA_DIR", storage ?? Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable("FUND_API_URL", api.BaseUrl);
            host.Setup();
        }

        public T Screen<T>() => Host.Presenter.Screens.OfType<T>().Last();

        /// <summary>What the phone showed besides the screens (dialer, browser, mail, maps) while the last lines were typed.</summary>
        public string Said { get; private set; }

        /// <summary>Types lines as the user would, each handled before the next.</summary>
        public TestPhone Type(params string[] lines)
        {
            var said = new StringWriter();
            var (console, phone) = (Console.Out, PhoneConsole.Out);
            Console.SetOut(said);
            PhoneConsole.Out = said;
            try
            {
                Host.Run(new StringReader(string.Join("\n", lines)));
            }
            finally
            {
                Console.SetOut(console);
                PhoneConsole.Out = phone;
                Said = said.ToString();
            }
            return this;
        }
    }
}
