/*
 * Shows why a registration code was rejected and, for an expired code, lets the user request a new
 * one. Prepare keeps the RegisterData and picks the title, description and resend permission from
 * its RegisterCodeStatus. ResendCodeCommand then reuses that same data to return to the
 * communication choice screen. When the view appears, any ResetPasswordCodeEntryViewModel screen
 * is closed.
 */
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.SignIn
{
    [AllowAnonymousAccess]
    public class RegisterPasswordCodeErrorViewModel : BaseViewModel<RegisterData>
    {
        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// Held from Prepare so the resend can pass the same registration details back unchanged.
        /// </summary>
        private RegisterData _registerData;
        
        public RegisterPasswordCodeErrorViewModel(IMvxNavigationService navigationService,
                                                    IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = navigationService;
        }
        
        public override string Title => Resources.Register;

        public override string ScreenName => "register_password_code_error";
        
        private string _errorTitle;
        public string ErrorTitle
        {
            get => _errorTitle;
            private set
            {
                if (string.Equals(_errorTitle, value, StringComparison.Ordinal))
                    return;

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
                if (string.Equals(_errorDescription, value, StringComparison.Ordinal))
                    return;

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
        
        public override void Prepare(RegisterData parameter)
        {
            _registerData = parameter;
            
            // Resend starts off on each Prepare, so only the Expired case below can turn it on.
            CanResend = false;
            
            // Only Expired and TooManyRequests are handled. For any other status, the title and
            // description keep their previous values, which start as null, and resending stays
            // off. For example, TooManyRequests shows the attempts message with no resend.
            switch (_registerData.RegisterCodeStatus)
            {
                case PasswordCodeStatus.Expired:
                    ErrorTitle = Resources.CodeExpired;
                    ErrorDescription = Resources.YourCodeHasExpired;
                    CanResend = true;
                    break;
                case PasswordCodeStatus.TooManyRequests:
                    ErrorTitle = Resources.TooManyAttempts;
                    ErrorDescription = Resources.TooManyCodeAttemptsMessage;
                    break;
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            
            // The screen being closed is the reset-password code entry, which the register flow
            // also navigates to for entering its code.
            var presentationHint = new CloseViewModelsPresentationHint()
            {
                ViewModelTypes = {
                    typeof(ResetPassword.ResetPasswordCodeEntryViewModel)
                }
            };
            
            _navigationService.ChangePresentation(presentationHint);
        }

        public IMvxAsyncCommand ResendCodeCommand => new MvxAsyncCommand(ResendCode);

        private async Task ResendCode()
        {
            // The command checks CanResend itself, so invoking it while resend is off does
            // nothing.
            if (CanResend)
                await _navigationService.Navigate<RegisterSelectCommunicationViewModel, RegisterData>(_registerData);
        }
    }
}
