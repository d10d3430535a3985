using Fusion.MobileHealthFund.Core.ViewModels;
using Fusion.MobileHealthFund.Core.ViewModels.ChangePassword;
using Fusion.MobileHealthFund.Core.ViewModels.SignIn;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [Collection("app")]
    public class PasswordAndBiometricTests
    {
        readonly ApiStandIn _api;

        public PasswordAndBiometricTests(ApiStandIn api) => _api = api;

        [Fact]
        public void WrongCurrentAndWeakNewPasswordsAreRefused_TheNewOneSignsIn()
        {
            using var api = new ApiStandIn();
            var phone = TestPhone.SignedIn(api).Type("tap Settings", "tap Change password", "Password = wrong", "ValidatePasswordCommand");
            Assert.Equal("The password is incorrect.", phone.Screen<CurrentPasswordViewModel>().ErrorMessage);

            // The correct current password gets past the first screen, but a three-character new
            // password is refused on the next one.
            phone.Type("Password = Family#2024", "ValidatePasswordCommand", "NewPassword = abc", "ChangePasswordCommand");
            Assert.True(phone.Screen<NewPasswordViewModel>().PasswordHasError);

            phone.Type("NewPassword = Taylor#2027", "ChangePasswordCommand");
            Assert.IsType<ChangePasswordSuccessViewModel>(phone.Top);

            // From the success screen, signs in again with the new password and then repeats
            // SignedIn's closing CancelCommand and person 1 choice.
            phone.Type("SignInCommand", "Username = 10000001", "Password = Taylor#2027", "SignInCommand", "CancelCommand", "PersonSelectedCommand 1");
            Assert.IsType<DashboardViewModel>(phone.Top);
        }

        [Fact]
        public void FingerprintTurnedOnSignsIn_TurnedOffIsNoLongerOffered()
        {
            // Fingerprint is switched on and the prompt is answered with y; after signing out, the
            // sign-in screen must offer biometric sign-in.
            var phone = TestPhone.SignedIn(_api).Type("tap Settings", "tap Touch ID", "IsEnabled = true", "y", "back", "tap Sign out", "SignInCommand");
            Assert.True(phone.Screen<SignInViewModel>().UseBiometric);

            phone.Type("ValidateBiometricsCommand", "y");
            Assert.IsType<DashboardViewModel>(phone.Top);

            phone.Type("tap Settings", "tap Touch ID", "IsEnabled = false", "back", "back", "tap Sign out", "SignInCommand");
            Assert.False(phone.Screen<SignInViewModel>().UseBiometric);
        }
    }
}
