using Fusion.MobileHealthFund.Core.ViewModels;
using Fusion.MobileHealthFund.Core.ViewModels.ResetPassword;
using Fusion.MobileHealthFund.Core.ViewModels.SignIn;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [Collection("app")]
    public class RegisterAndResetTests
    {
        readonly ApiStandIn _api;

        public RegisterAndResetTests(ApiStandIn api) => _api = api;

        [Fact]
        public void UnregisteredMemberRegistersWithTheCodeThenSignsIn()
        {
            var phone = new TestPhone(_api).Type("CloseCommand", "RegisterCommand",
                "MembershipId = 10000003", "LastName = Nguyen", "DateOfBirth = 1991-11-30", "NextCommand", "Code = 000000", "NextCommand");
            Assert.Equal("The number you entered doesn't match the code we sent. Please try again.", phone.Screen<ResetPasswordCodeEntryViewModel>().CodeErrorMessage);

            phone.Type("Code = " + _api.LastCode(), "NextCommand", "Password = Nguyen#2025", "RegisterCommand", "CancelCommand", "PersonSelectedCommand 1");
            Assert.IsType<DashboardViewModel>(phone.Top);

            var again = new TestPhone(_api).Type("CloseCommand", "SignInCommand", "Username = 10000003", "Password = Nguyen#2025", "SignInCommand", "CancelCommand", "PersonSelectedCommand 2");
            Assert.IsType<DashboardViewModel>(again.Top);
        }

        [Fact]
        public void TooManyWrongCodesShowTheCodeErrorScreen()
        {
            using var api = new ApiStandIn();
            var phone = new TestPhone(api).Type("CloseCommand", "RegisterCommand",
                "MembershipId = 10000003", "LastName = Nguyen", "DateOfBirth = 1991-11-30", "NextCommand");
            // After five wrong codes in a row, the registration must end on the code error screen.
            for (var i = 0; i < 5; i++)
            {
                phone.Type("Code = 000000", "NextCommand");
            }
            Assert.IsType<RegisterPasswordCodeErrorViewModel>(phone.Top);
        }

        [Fact]
        public void ResetPasswordMakesTheNewPasswordWorkAndNotTheOld()
        {
            using var api = new ApiStandIn();
            var phone = new TestPhone(api).Type("CloseCommand", "SignInCommand", "ForgotPasswordCommand",
                "Model.Username = 10000001", "Model.LastName = Taylor", "Model.DateOfBirth = 1980-04-12", "RequestCommand");
            phone.Type("Code = " + api.LastCode(), "NextCommand", "Model.NewPassword = Taylor#2026", "ResetPasswordCommand");
            Assert.IsType<ResetPasswordSubmitSuccessViewModel>(phone.Top);

            // The old password must now be refused, shown as non-empty error text on the sign-in
            // screen.
            phone.Type("SignInCommand", "Username = 10000001", "Password = Family#2024", "SignInCommand");
            Assert.False(string.IsNullOrEmpty(phone.Screen<SignInViewModel>().ErrorText));

            phone.Type("Password = Taylor#2026", "SignInCommand", "CancelCommand", "PersonSelectedCommand 1");
            Assert.IsType<DashboardViewModel>(phone.Top);
        }
    }
}
