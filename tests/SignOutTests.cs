/*
 * Signing out must clear the stored access token and the authenticated state. Resetting the app
 * must also forget the registration and username and return to the start screen.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.ViewModels;
using MvvmCross;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [Collection("app")]
    public class SignOutTests
    {
        readonly ApiStandIn _api;

        public SignOutTests(ApiStandIn api) => _api = api;

        [Fact]
        public async System.Threading.Tasks.Task SignOutClearsTheTokens_ResetAppGoesBackToStart()
        {
            var phone = TestPhone.SignedIn(_api);
            // The settings are resolved from the MvvmCross container, which the newest host setup
            // fills. Here that is this phone's.
            var settings = Mvx.IoCProvider.Resolve<IUserSettings>();
            Assert.False(string.IsNullOrEmpty(await settings.GetAccessToken()));

            phone.Type("tap Sign out");
            Assert.Equal("", await settings.GetAccessToken());
            Assert.False(Mvx.IoCProvider.Resolve<IAuthenticationHelper>().IsAuthenticated);

            phone.Type("tap Settings", "tap Reset app", "y");
            Assert.IsType<StartViewModel>(phone.Top);
            Assert.False(settings.HasRegistered);
            Assert.True(string.IsNullOrEmpty(await settings.GetUsername()));
        }
    }
}
