/*
 * Shows the error screen for a reset-password code that has expired or has had too many attempts.
 * Prepare reads CodeStatus from the incoming ResetPasswordData and sets the title, the description
 * and whether a resend is allowed. ViewAppeared then closes the code entry screen. The resend
 * command uses the same data object to go back to channel selection, but only when Prepare enabled
 * it.
 */
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using System.Threading;

namespace Fusion.MobileHealthFund.Core.ViewModels.ResetPassword
{
    [AllowAnonymousAccess]
    public class ResetPasswordCodeErrorViewModel : BaseViewModel<ResetPasswordData>
    {
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Kept from Prepare so ResendCode can pass the same object, with its username and channel
        /// list, back to channel selection.
        /// </summary>
        private ResetPasswordData _resetPasswordData;
        public ResetPasswordCodeErrorViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.ForgotPassword;

        public override string ScreenName => "reset_password_code_error";

        private string _errorTitle;
        public string ErrorTitle
        {
            get => _errorTitle;
            private set
            {
                // The ordinal comparison skips the change notification when the text is the same,
                // so a repeated Prepare with the same status causes no redundant binding updates.
                if (string.Equals(_errorTitle, value, StringComparison.Ordinal)) return;
                _errorTitle = value;
                RaisePropertyChanged(() => ErrorTitle);
            }
        }

        private string _errorDescription;
        public string ErrorDescription
        {
            get => _errorDescription;
            private set
            {
                if (string.Equals(_errorDescription, value, StringComparison.Ordinal)) return;
                _errorDescription = value;
                RaisePropertyChanged(() => ErrorDescription);
            }
        }

        private bool _canResend;
        public bool CanResend
        {
            get => _canResend;
            private set
            {
                if (_canResend == value)
                    return;
                _canResend = value;
                RaisePropertyChanged(() => CanResend);
            }
        }

        public override void Prepare(ResetPasswordData parameter)
        {
            _resetPasswordData = parameter;
        
            // Resend starts disabled, so any status other than Expired leaves it off. That
            // includes TooManyRequests and any status the switch does not list. An unlisted status
            // also leaves the title and description as they were, which is null on the first call.
            CanResend = false;
            switch (_resetPasswordData.CodeStatus)
            {
                case ResetPasswordCodeStatus.Expired:
                    // This is possible if the user sends a code, navigates away, then comes back
                    // once it has expired. This makes the next tap onwards "soft"
                    ErrorTitle = Resources.CodeExpired;
                    ErrorDescription = Resources.YourCodeHasExpired;
                    CanResend = true;
                    break;
                
                // CanResend stays false here, so the resend command does nothing for this status.
                case ResetPasswordCodeStatus.TooManyRequests:
                    ErrorTitle = Resources.TooManyAttempts;
                    ErrorDescription = Resources.TooManyCodeAttemptsMessage;
                    break;
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Once this screen is visible, the code entry screen is closed, so going back does not
            // return to a code that can no longer be used.
            var closeHint = new CloseViewModelsPresentationHint();
            closeHint.ViewModelTypes.Add(typeof(ResetPasswordCodeEntryViewModel));
            _navigationService.ChangePresentation(closeHint);
        }

        public IMvxAsyncCommand ResendCodeCommand
            => new MvvmCross.Commands.MvxAsyncCommand(ResendCode);

        private async Task ResendCode()
        {
            // This check makes the command a no-op whenever Prepare did not enable resending, even
            // if the view still triggers it.
            if (CanResend)
            {
                // The same ResetPasswordData instance is sent on, so the channel selection screen
                // rebuilds its list from the communications already stored in it.
                await _navigationService.Navigate<ResetPasswordSelectCommunicationViewModel, ResetPasswordData>(_resetPasswordData, null, CancellationToken.None);
            }
        }

    }
}
