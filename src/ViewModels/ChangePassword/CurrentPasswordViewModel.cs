/*
 * Asks the signed-in user for their current password and checks it through the data service before
 * the new-password step. ValidatePassword clears any old error, then DataCall runs the check and
 * routes to OnSuccess or OnError. On success, or on a 403 API error for which MFARequired returns
 * something, the web host's callback runs when the platform is Unknown; otherwise
 * NewPasswordViewModel opens with the entered password. Every other error shows the
 * incorrect-password message. The forgot-password command is wrapped in an analytics command with
 * its own event name before it opens reset-password verification.
 */
using System.Threading.Tasks;
using Refit;
using System.Net;

namespace Fusion.MobileHealthFund.Core.ViewModels.ChangePassword
{
    /// <summary>
    /// This view model is intended to be used as a view model  that would come on the top of the dashboard.
    /// It will be presented when the change password is requested.
    /// The reason for not inheriting from the current state is that this view model will be required to sign in.
    /// </summary>
    public class CurrentPasswordViewModel : BaseViewModel
    {
        #region Constructors

        private readonly MvvmCross.Navigation.IMvxNavigationService _navigationService;

        private readonly Services.IAnalyticsService _analyticsService;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="bvmConstructor">The basic view constructor model.</param>
        public CurrentPasswordViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        #endregion
        

        public override string Title => Resources.ChangePassword;
        public override string ScreenName => "change_password_start";

        private string password;

        public string Password
        {
            get => this.password;
            set
            {
                if (string.Equals(this.password, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        private string errorMessage;

        public string ErrorMessage
        {
            get => this.errorMessage;
            set
            {
                if (string.Equals(this.errorMessage, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        private bool hasForgotPasswordUrl;

        public bool HasForgotPasswordUrl
        {
            get => this.hasForgotPasswordUrl;
            set
            {
                if (this.hasForgotPasswordUrl == value)
                {
                    return;
                }

                this.hasForgotPasswordUrl = value;
                RaisePropertyChanged(() => HasForgotPasswordUrl);
            }
        }

        /// <summary>
        /// SuccessCallBackWeb will be executed when password has been validated successfully.
        /// </summary>
        private System.Func<Task> _ValidateSuccessCallBackWeb;

        /// <summary>
        /// Used when validation succeeds on the web platform.
        /// </summary>
        public System.Func<Task> ValidateSuccessCallBackWeb
        {
            get => _ValidateSuccessCallBackWeb;
            set
            {
                if (object.Equals(_ValidateSuccessCallBackWeb, value))
                {
                    return;
                }

                _ValidateSuccessCallBackWeb = value;
                RaisePropertyChanged(() => ValidateSuccessCallBackWeb);
            }
        }

        #region Commands

        public MvvmCross.Commands.IMvxAsyncCommand ValidatePasswordCommand => new MvvmCross.Commands.MvxAsyncCommand(ValidatePassword);

        /// <summary>
        /// A new wrapped command is built on each read, carrying the analytics service and the
        /// event name.
        /// </summary>
        public MvvmCross.Commands.IMvxAsyncCommand ForgotPasswordCommand => new Helpers.AnalyticsAsyncCommand(AnalyticsService, "user_forgotten_password", ForgotPassword);

        #endregion
        #region Command execution


        private async Task ValidatePassword()
        {
            // Clearing first keeps an error from an earlier attempt from showing while the new
            // check runs; OnError sets it again if this check fails.
            ErrorMessage = string.Empty;
            await DataCall(ct => DataService.ValidatePassword(Password, ct), OnSuccess, OnError);
        }

        public async Task OnSuccess()
        {
            // An Unknown platform is treated here as the web host. ValidateSuccessCallBackWeb must
            // already be assigned by then, since it is invoked directly.
            if (DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Unknown)
            {
                await ValidateSuccessCallBackWeb();
            }
            else
            {
                // The plain-text password is handed to the next step as its navigation parameter.
                await _navigationService.Navigate<NewPasswordViewModel, string>(Password);

            }
        }

        public async Task OnError(System.Exception e)
        {
            // A 403 that MFARequired recognises takes the same route as OnSuccess, either the web
            // callback or the new-password screen. Any other exception, including non-API failures
            // and other status codes, ends in the incorrect-password message.
            if (e is ApiException apiEx && apiEx.StatusCode == HttpStatusCode.Forbidden && MFARequired(apiEx) != null)
            {
                if (DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Unknown)
                {
                    await ValidateSuccessCallBackWeb();
                }
                else
                {
                    await _navigationService.Navigate<NewPasswordViewModel, string>(Password);
                }

            }
            else
            {
                ErrorMessage = Resources.IncorrectPassword;
            }
        }


        private async Task ForgotPassword()
        {
            await _navigationService.Navigate<ResetPassword.ResetPasswordVerificationViewModel>();
        }

        #endregion
    }
}
