/*
 * Handles the new-password step of changing a password. The current password arrives as the
 * navigation parameter through Prepare or SetCurrentPassword. ChangePasswordCommand runs
 * ChangePassword, which validates NewPassword locally and then calls DataService.UpdatePassword
 * through DataCall, sending the result to OnSuccess or OnError. OnSuccess clears the authenticated
 * flag, stores the change time and opens the success screen with the response. When
 * UITestHelper.IsFakeSubmit is set, a canned verified response replaces the service call.
 */
using System;
using System.Threading.Tasks;
using Refit;
using MvvmCross.Commands;
using Fusion.MobileHealthFund.Core.Models;
using System.Threading;
using Fusion.MobileHealthFund.Core.Helpers;
using MvvmCross.Navigation;
using Fusion.MobileHealthFund.Core.Services;


namespace Fusion.MobileHealthFund.Core.ViewModels.ChangePassword
{
    public class NewPasswordViewModel : BaseViewModel<string>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// This value is set only from Prepare or SetCurrentPassword. Its property is private, so
        /// the view cannot bind to it.
        /// </summary>
        string _currentPassword;
        string _newPassword;
        string _passwordInfoText;
        bool _passwordHasError;

        public NewPasswordViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;

            // The configured minimum length is inserted into the requirements text shown to the
            // user.
            PasswordInfoText = string.Format(Resources.PasswordRequirementsDescription, GlobalSettings.PasswordMinLength);
        }

		public override string Title =>  Resources.ChangePassword;

		public override string ScreenName => "change_password_enter_new";

        string CurrentPassword
        {
            get => _currentPassword;
            set
            {
                // Ordinal comparison means a change in case alone counts as a new value and raises
                // a notification.
                if (string.Equals(_currentPassword, value, StringComparison.Ordinal))
                    return;
                _currentPassword = value;
                RaisePropertyChanged(() => CurrentPassword);
            }
        }

        public string NewPassword
        {
            get => _newPassword;
            set
            {
                if (string.Equals(_newPassword, value, StringComparison.Ordinal))
                    return;
                _newPassword = value;
                RaisePropertyChanged(() => NewPassword);
            }
        }

        public string PasswordInfoText
        {
            get => _passwordInfoText;
            set
            {
                if (string.Equals(_passwordInfoText, value, StringComparison.Ordinal))
                    return;
                _passwordInfoText = value;
                RaisePropertyChanged(() => PasswordInfoText);
            }
        }


        public bool PasswordHasError
        {
            get => _passwordHasError;
            set
            {
                if (_passwordHasError == value)
                    return;
                _passwordHasError = value;
                RaisePropertyChanged(() => PasswordHasError);
            }
        }

        /// <summary>
        /// The maximum is fixed at 20 and exposed for the view to bind to.
        /// </summary>
        public int PasswordMaxLength => 20;

        public override void Prepare(string parameter)
        {
            CurrentPassword = parameter;
        }

        /// <summary>
        /// The command wraps ChangePassword with the "change_password_tapped" event name. A new
        /// command object is built on every get.
        /// </summary>
        public IMvxAsyncCommand ChangePasswordCommand => new AnalyticsAsyncCommand(AnalyticsService, "change_password_tapped", ChangePassword);
        public async Task ChangePassword()
        {
            // Clearing the error first means a message from an earlier attempt does not stay
            // visible.
            ErrorText = string.Empty;
            if (ValidatePasswordInput())
            {
                if(UITestHelper.IsFakeSubmit)
                {
                    // The fake path still goes through DataCall, so OnSuccess runs just as it
                    // would for a real response with PasswordChangeVerified true.
                    var call = new Func<CancellationToken, Task<UpdatePasswordResponse>>(async (ct) => { return await Task.FromResult(new UpdatePasswordResponse { PasswordChangeVerified = true }); });
                    await DataCall(call, OnSuccess, OnError);
                }
                else
                {
                    await DataCall(ct => DataService.UpdatePassword(CurrentPassword, NewPassword, ct), OnSuccess, OnError);
                }

            }
		}

        public async Task OnSuccess(UpdatePasswordResponse response)
        {
            // The session is marked unauthenticated after the change, and the change time is
            // recorded in user settings.
            Authentication.IsAuthenticated = false;
            UserSettings.ChangedPasswordDate = DateTimeOffset.Now;
            await _navigationService.Navigate<ChangePasswordSuccessViewModel, UpdatePasswordResponse>(response);
        }

        public void SetCurrentPassword(string password)
        {
            CurrentPassword = password;
        }

        public async Task OnError(Exception e)
        {
            string message = Resources.UnableToUpdatePasswordMessage;
            // Only a Refit ApiException that has a response body is searched for a server message.
            // A blank message, or any other exception, falls back to the generic text.
            if (e is ApiException api && api.HasContent)
            {
                string apiErrorMessage = GetApiErrorMessage(api);
                if (!string.IsNullOrWhiteSpace(apiErrorMessage))
                {
                    message = apiErrorMessage;
                }
            }

            ErrorText = message;

        }

        /// <summary>
        /// The validator requires the configured length plus at least one upper-case letter, one
        /// lower-case letter and one digit. Null or blank input fails before Validate is called.
        /// The result is stored in PasswordHasError for the view, and its inverse is returned.
        /// </summary>
        bool ValidatePasswordInput()
        {
            var validator = new PasswordHelper().MustHaveLength(GlobalSettings.PasswordMinLength).MustHaveAtAtLeastOneUpperCase()
                .MustHaveAtAtLeastOneLowerCase().MustHaveAtAtLeastOneNumberic();
                
            if (string.IsNullOrWhiteSpace(NewPassword) || !validator.Validate(NewPassword))
            {
                PasswordHasError = true;
            }
            else
            {
                PasswordHasError = false;
            }

            return !PasswordHasError;
        }
    }
}
