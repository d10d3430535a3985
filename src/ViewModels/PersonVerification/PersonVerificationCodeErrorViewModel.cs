/*
 * Shows the result of a failed code request or submit in the verification flow. Prepare takes a
 * status and the navigation parameters. Expired sets the expired texts and allows resend.
 * TooManyRequests sets the too-many-attempts texts and leaves resend off. Any other status leaves
 * the texts unset. Once the view appears, it asks the navigation service to close the code entry
 * screen. An allowed resend opens a new code entry screen with the same parameters, so a correct
 * code still leads to the same target.
 */
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.ViewModels.PersonVerification
{
    public class
        PersonVerificationCodeErrorViewModel : BaseViewModel<(PasswordCodeStatus, ViewModelNavigationParameters)>
    {
        private readonly IMvxNavigationService _navigationService;

        public PersonVerificationCodeErrorViewModel(IMvxNavigationService navigationService,
            IBvmConstructor bvmConstructor ) :
            base(bvmConstructor)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Depends on _viewModelNavigationParameters, which Prepare stores; a DigitalCardViewModel
        /// target gets the digital card title and any other target gets an empty title.
        /// </summary>
        public override string Title => _viewModelNavigationParameters.ViewModelType == typeof(DigitalCardViewModel) ?  Resources.DigitalCard : "";

        public override string ScreenName => "person_verification_code_error";

        private ViewModelNavigationParameters _viewModelNavigationParameters;

        private string _errorTitle;

        public string ErrorTitle
        {
            get => _errorTitle;
            private set
            {
                if (string.Equals(_errorTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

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
                {
                    return;
                }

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
                {
                    return;
                }

                _canResend = value;
                RaisePropertyChanged(() => CanResend);
            }
        }

        public override void Prepare((PasswordCodeStatus , ViewModelNavigationParameters ) parameter)
        {
            _viewModelNavigationParameters = parameter.Item2;
            // CanResend is reset first so only the Expired case turns it on; a status with no case
            // leaves both texts at their earlier values, null on a new instance.
            CanResend = false;
            
            switch (parameter.Item1)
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
            // ChangePresentation only works on viewAppeared or later.
            _navigationService.ChangePresentation(new CloseViewModelsPresentationHint { ViewModelTypes = { typeof(PersonVerificationCodeEntryViewModel) } });
        }

        public IMvxAsyncCommand ResendCodeCommand => new MvxAsyncCommand(ResendCode);

        private async Task ResendCode()
        {
            // The command is always bound, so this guard makes it do nothing for TooManyRequests.
            if (CanResend)
            {
                // Passing the stored parameters on keeps the same target type for the new code
                // entry screen.
                await _navigationService.Navigate<PersonVerificationCodeEntryViewModel, ViewModelNavigationParameters>(_viewModelNavigationParameters);
            }
        }
    }
}
