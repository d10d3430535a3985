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

        public TestPhone(ApiStandIn api, Action<IUserSettings> before = null)
        {
            Setup(Host, api);
            PhoneSecurity.InstalledFromStoreAnswer = true;
            if (before != null)
            {
                Host.Ui.Invoke(() => before(Mvx.IoCProvider.Resolve<IUserSettings>())).Wait();
            }
            Host.Start();
        }

        public IMvxViewModel Top => Host.Presenter.Top;

        /// <summary>The host's setup for a new phone: its own storage folder, and the API stand-in.</summary>
        public static void Setup(ConsoleHost host, ApiStandIn api)
        {
            Environment.SetEnvironmentVariable("APP_DATA_DIR", Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable("FUND_API_URL", api.BaseUrl);
            host.Setup();
        }

        public T Screen<T>() => Host.Presenter.Screens.OfType<T>().Last();

        /// <summary>Types lines as the user would, each handled before the next.</summary>
        public TestPhone Type(params string[] lines)
        {
            Host.Run(new StringReader(string.Join("\n", lines)));
            return this;
        }
    }
}
