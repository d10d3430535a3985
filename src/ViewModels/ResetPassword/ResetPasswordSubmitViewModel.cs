/*
 * Collects and submits a new password for the account named by the username and token passed to
 * Prepare. The bound Model holds all three values and is sent whole to
 * DataService.ResetPasswordSubmit. Submission happens only after ValidatePasswordInput passes, and
 * it sets PasswordHasError for the view. On success, local sign-in state is cleared, the cached
 * membership ID is updated when it differs from the username, and the change date is stored. The
 * response is then passed to the success screen.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Threading;

namespace Fusion.MobileHealthFund.Core.ViewModels.ResetPassword
{
    [AllowAnonymousAccess]
    public class ResetPasswordSubmitViewModel : BaseViewModel<(string username, string token)>
    {
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Created once per view model; the view binds NewPassword on it, and Prepare fills
        /// Username and Token.
        /// </summary>
        public ResetPasswordSubmission Model { get; } = new ResetPasswordSubmission();

        public ResetPasswordSubmitViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.ForgotPassword;

        public override string ScreenName => "reset_password_new_password";

        public override string[] Steps => UsesNewMfaRegisterAndResetPasswordFlows
            ? StepsHelper.ResetPasswordWithMFAFlow
            : StepsHelper.ResetPassword;

        /// <summary>
        /// The step number is 3 under the MFA step list and 4 under the older one, matching the
        /// list Steps picks.
        /// </summary>
        public override int CurrentStep => UsesNewMfaRegisterAndResetPasswordFlows ? 3 : 4;

        public override string Subtitle => Resources.CreatePassword;

        private bool _tokenValidated;
        public bool TokenValidated
        {
            get => _tokenValidated;
            private set
            {
                if (_tokenValidated == value) return;
                _tokenValidated = value;
                RaisePropertyChanged(() => TokenValidated);
            }
        }
     

        /// <summary>
        /// The minimum length shown here comes from the same setting the validator uses, so the
        /// hint and the check agree.
        /// </summary>
        public string PasswordInfoText => string.Format(Resources.PasswordRequirementsDescription, GlobalSettings.PasswordMinLength);

        private bool _passwordHasError;
        public bool PasswordHasError
        {
            get => _passwordHasError;
            private set
            {
                if (_passwordHasError == value) return;

                _passwordHasError = value;
                RaisePropertyChanged(() => PasswordHasError);
            }
        }

        /// <summary>
        /// This fixed limit is exposed for the view to use.
        /// </summary>
        public int PasswordMaxLength => 20;

        public IMvxAsyncCommand ResetPasswordCommand
           => new MvvmCross.Commands.MvxAsyncCommand(ResetPassword);

        public override void Prepare((string username, string token) parameter)
        {
            Model.Username = parameter.username;
            Model.Token = parameter.token;
        }
        public override async Task Initialize()
        {
            await base.Initialize();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            var closeHint = new CloseViewModelsPresentationHint();
            // When this screen appears, the navigation service is asked to close any
            // ResetPasswordSubmitSuccessViewModel.
            closeHint.ViewModelTypes.Add(typeof(ResetPasswordSubmitSuccessViewModel));
            _navigationService.ChangePresentation(closeHint);
        }

        private async Task ResetPassword()
        {
            // A previous error message is cleared before each new attempt.
            ErrorText = string.Empty;

            // Nothing is sent when validation fails; PasswordHasError has already been set for the
            // view.
            if (ValidatePasswordInput())
            {
                if (UITestHelper.IsFakeSubmit)
                {
                    await DataCall(async (CancellationToken ct) =>
                    {
                        // The fake response has PasswordChangeVerified set to false, so the
                        // success screen shows the wait message in UI tests.
                        return await Task.FromResult(new ResetPasswordSubmissionResponse
                        {
                            PasswordChangeVerified = false
                        });
                    }, OnSuccess);
                }
                else
                {
                    await DataCall((CancellationToken ct) =>
                    {
                        return DataService.ResetPasswordSubmit(Model, ct);
                    }, OnSuccess);
                }
            }
        }

        private bool ValidatePasswordInput()
        {
            // The rules are the configured minimum length plus at least one upper-case letter, one
            // lower-case letter and one digit. For example, an all-lowercase password fails the
            // upper-case rule.
            var passwordValidator = new PasswordHelper()
                .MustHaveLength(GlobalSettings.PasswordMinLength)
                .MustHaveAtAtLeastOneUpperCase()
                .MustHaveAtAtLeastOneLowerCase()
                .MustHaveAtAtLeastOneNumberic();



            // Blank input is rejected before the validator runs, so the validator never sees a
            // null or whitespace-only password.
            if (string.IsNullOrWhiteSpace(Model.NewPassword) || !passwordValidator.Validate(Model.NewPassword))
            {
                PasswordHasError = true;
            }
            else
            {
                PasswordHasError = false;
            }

            // The result is read back from the property just set, so the return value and the
            // view's error state always match.
            return !PasswordHasError;
        }


        /// <summary>
        /// DataCall runs this handler with the server response. Local state is changed before
        /// navigating, so the success screen opens with sign-in state already reset.
        /// </summary>
        private async Task OnSuccess(ResetPasswordSubmissionResponse response)
        {
            // clear the stored authentication so user can't try to resubmit again
            Authentication.IsAuthenticated = false;
            // Biometric sign-in is switched off as well, since it was set up under the old
            // password.
            UserSettings.HasBiometricLogin = false;

            // if they have just reset their Fans Id password, then the old SignIn password and Fans Id Password
            // is no longer the same. Clear the local user cache so they must log in again
            if ((await UserSettings.GetMembershipId()).ToString(CultureInfo.InvariantCulture) != Model.Username)
            {
                // For example, a stored ID of 12345 with username "12345" skips this block. A
                // username of "jsmith" clears the cache, resets the registration flag and person
                // ID, and leaves the stored membership ID unchanged because TryParse fails.
                DataService.ClearUserCache();

                // if the user has a different username to their previous FansId username, force a login
                UserSettings.HasRegistered = false;

                // Person ID 0 is written so no earlier person stays linked to the cached state.
                await UserSettings.SetPersonId(0);

                // if forced to login again, update the cached username
                if (int.TryParse(Model.Username, NumberStyles.Integer, CultureInfo.InvariantCulture, out var username))
                {
                    // Only numeric usernames are stored; "12345" becomes 12345.
                    await UserSettings.SetMembershipId(username);
                }
            }

            // remember the reset password date
            UserSettings.ChangedPasswordDate = DateTimeOffset.Now;

            // The response is forwarded so the success screen can choose its message from
            // PasswordChangeVerified.
            await _navigationService.Navigate<ResetPasswordSubmitSuccessViewModel, ResetPasswordSubmissionResponse>(response, null, CancellationToken.None);
        }
    }
}
