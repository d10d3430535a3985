/*
 * Checks where the app opens: onboarding and then start for a new user, and root for a registered
 * one.
 */
using Fusion.MobileHealthFund.Core.ViewModels;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [Collection("app")]
    public class StartTests
    {
        readonly ApiStandIn _api;

        public StartTests(ApiStandIn api) => _api = api;

        [Fact]
        public void NewUserSeesTheCardsThenStart_RegisteredUserGoesToRoot()
        {
            var phone = new TestPhone(_api);
            var onboarding = Assert.IsType<OnboardingViewModel>(phone.Top);
            Assert.NotEmpty(onboarding.Items);
            phone.Type("CloseCommand");
            Assert.IsType<StartViewModel>(phone.Top);

            // The settings callback runs before the host starts, so this phone opens as a
            // registered user who has seen the cards. Root only has to be somewhere among the
            // screens.
            var registered = new TestPhone(_api, settings => { settings.HasSeenIntroCards = true; settings.HasRegistered = true; });
            Assert.Contains(registered.Host.Presenter.Screens, s => s is RootViewModel);
        }
    }
}
