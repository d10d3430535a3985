using Fusion.MobileHealthFund.Core.ViewModels;
using Fusion.MobileHealthFund.Core.ViewModels.SignIn;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [Collection("app")]
    public class SignInTests
    {
        readonly ApiStandIn _api;

        public SignInTests(ApiStandIn api) => _api = api;

        /// <summary>
        /// Closes the onboarding cards and opens the sign-in screen on a new phone.
        /// </summary>
        static TestPhone SignInScreen(ApiStandIn api) => new TestPhone(api).Type("CloseCommand", "SignInCommand");

        [Fact]
        public void WrongPasswordShowsTheError_RightOneReachesTheDashboard()
        {
            var phone = SignInScreen(_api).Type("Username = 10000001", "Password = wrong", "SignInCommand");
            Assert.Equal("Your membership ID or password is incorrect. Please try again.", phone.Screen<SignInViewModel>().ErrorText);

            phone.Type("Password = Family#2024", "SignInCommand", "CancelCommand", "PersonSelectedCommand 1");
            Assert.IsType<DashboardViewModel>(phone.Top);
            Assert.Equal(4, phone.Host.Presenter.Widgets.Count);
        }

        [Fact]
        public void MemberWithMfaSignsInWithTheCodeSent()
        {
            var phone = SignInScreen(_api).Type("Username = 10000002", "Password = Secure#2024", "SignInCommand");
            Assert.IsType<MFACodeDeliverySelectionViewModel>(phone.Top);

            // Pressing Next before a delivery method is chosen must not print an app error. The
            // test does not check which screen follows.
            phone.Type("NextCommand");
            Assert.DoesNotContain("app error", phone.Said);

            phone.Type("SelectedMfaAuth = 1", "NextCommand", "Code = 000000", "NextCommand");
            Assert.Equal("The code you entered is incorrect. Please try again.", phone.Screen<MFACodeEntryViewModel>().CodeErrorMessage);

            phone.Type("Code = " + _api.LastCode(), "NextCommand", "CancelCommand");
            Assert.IsType<DashboardViewModel>(phone.Top);
        }

        [Fact]
        public void FingerprintSignsInAgainWithTheStoredToken()
        {
            var phone = SignInScreen(_api).Type("Username = 10000001", "Password = Family#2024", "SignInCommand", "EnableBiometricsCommand", "y", "PersonSelectedCommand 1");
            Assert.IsType<DashboardViewModel>(phone.Top);

            // Declining the fingerprint prompt with n must leave the user on the sign-in screen.
            phone.Type("tap Sign out", "SignInCommand", "ValidateBiometricsCommand", "n");
            Assert.IsType<SignInViewModel>(phone.Top);

            // Going back and trying again, then accepting with y, must reach the dashboard with
            // the stored token.
            phone.Type("back", "SignInCommand", "ValidateBiometricsCommand", "y");
            Assert.IsType<DashboardViewModel>(phone.Top);
        }
    }
}
