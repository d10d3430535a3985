/*
 * Shows the final confirmation after a new password has been submitted. Prepare picks one of two
 * messages from the submission response. ViewAppeared closes the four earlier reset screens, and
 * the sign-in command opens the sign-in screen.
 */
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.ViewModels.ResetPassword
{
    [AllowAnonymousAccess]
    public class ResetPasswordSubmitSuccessViewModel : BaseViewModel<ResetPasswordSubmissionResponse>
    {
        private readonly IMvxNavigationService _navigationService;

        public ResetPasswordSubmitSuccessViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.ForgotPassword;

        public override string ScreenName => "reset_password_success";

        private string _successMessage;
        public string SuccessMessage
        {
            get => _successMessage;
            private set
            {
                if (string.Equals(_successMessage, value, StringComparison.Ordinal)) return;
                _successMessage = value;
                RaisePropertyChanged(() => SuccessMessage);
            }
        }

        public IMvxAsyncCommand SignInCommand
           => new MvvmCross.Commands.MvxAsyncCommand(SignIn);

        public override void Prepare(ResetPasswordSubmissionResponse parameter)
        {
            // The comparison with true treats a null parameter the same as a false flag, so either
            // case shows the wait-before-signing-in message.
            if (parameter?.PasswordChangeVerified == true)
            {
                SuccessMessage = Resources.YouMayNowSignInWithYourNewPassword;
            }
            else
            {
                SuccessMessage = Resources.PleaseAllowUpTo2MinutesBeforeSigningIn;
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // All earlier reset screens are closed once this one shows, so going back cannot
            // re-enter the finished flow.
            var closeHint = new CloseViewModelsPresentationHint();
            closeHint.ViewModelTypes.Add(typeof(ResetPasswordSubmitViewModel));
            closeHint.ViewModelTypes.Add(typeof(ResetPasswordCodeEntryViewModel));
            closeHint.ViewModelTypes.Add(typeof(ResetPasswordSelectCommunicationViewModel));
            closeHint.ViewModelTypes.Add(typeof(ResetPasswordVerificationViewModel));
            _navigationService.ChangePresentation(closeHint);
        }

        private async Task SignIn()
        {
            await _navigationService.Navigate<SignInViewModel>();
        }
    }
}
