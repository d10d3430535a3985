/*
 * Runs the screen where the user types a verification code, and manages requesting, resending and
 * submitting that code. Prepare resets the request clock and count and, on Android, fills Code
 * from an SMS listener. Initialize then requests the first code and shows where it was sent.
 * NextCommand checks the code's length and submits it. A successful submit navigates to the view
 * model type carried in the navigation parameters, a 429 goes to the error screen and a 401 shows
 * a mismatch message. Resend shares _dateCodeRequested and _codeRequestedCount with the countdown:
 * it waits out 30 seconds, stops past the retry cap, and otherwise asks for a new code.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Extensions;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.PersonVerification;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.Fingerprint.Abstractions;
using Refit;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.PersonVerification
{
    public class
        PersonVerificationCodeEntryViewModel : BaseViewModel<ViewModelNavigationParameters>
    {
        private readonly IMvxNavigationService _navigationService;
        
        private ViewModelNavigationParameters _viewModelNavigationParameters;
        private IAnalyticsService _analyticsService;
        private AuthenticationType _authenticationType;

        /// <summary>
        /// Exact number of characters ValidateCodeInput accepts; only the length is checked, not
        /// whether the characters are digits.
        /// </summary>
        public int CodeLength { get; } = 6;

        public PersonVerificationCodeEntryViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // ChangePresentation only works on viewAppeared or later.
            _navigationService.ChangePresentation(new CloseViewModelsPresentationHint { ViewModelTypes = { typeof(SignInViewModel) } });
        }

        public override string Subtitle => Resources.SecurityCode;
        public override string ScreenName => "person_verification_code_entry";

        private string _code;
        /// <summary>
        /// Time of the latest code request; StartCountdownAndResend and StartResendTimer both
        /// measure the 30-second wait from this value.
        /// </summary>
        private DateTimeOffset _dateCodeRequested;
        /// <summary>
        /// Codes requested so far, starting at 1 in Prepare. Example: resends after each wait raise
        /// it to 2 and then 3; the next resend finds 3 &gt; MaxResendRetries and navigates to the
        /// error screen, so the first send plus two resends are allowed.
        /// </summary>
        private int _codeRequestedCount;
        const double TotalSecondsToWait = 30;
        const int MaxResendRetries = 2;

        public string Code
        {
            get => _code;
            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal))
                {
                    return;
                }

                _code = value;
                RaisePropertyChanged(() => Code);
            }
        }

        private string _codeErrorMessage;

        public string CodeErrorMessage
        {
            get => _codeErrorMessage;
            set
            {
                if (string.Equals(_codeErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _codeErrorMessage = value;
                RaisePropertyChanged(() => CodeErrorMessage);
            }
        }

        private string _resendTimerMessage;

        public string ResendTimerMessage
        {
            get => _resendTimerMessage;
            set
            {
                if (string.Equals(_resendTimerMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _resendTimerMessage = value;
                // ShowResendButton is derived from this message, so its change is raised as well,
                // hiding the button while a countdown is shown.
                RaisePropertyChanged(() => ShowResendButton);
                RaisePropertyChanged(() => ResendTimerMessage);
            }
        }

        /// <summary>
        /// An empty countdown message means no wait is in progress, so the resend button is shown.
        /// </summary>
        public bool ShowResendButton => string.IsNullOrEmpty(ResendTimerMessage);

        
        private string _weSentYourCodeDescription;

        public string WeSentYourCodeDescription
        {
            get => _weSentYourCodeDescription;
            private set
            {
                if (string.Equals(_weSentYourCodeDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _weSentYourCodeDescription = value;
                RaisePropertyChanged(() => WeSentYourCodeDescription);
            }
        }
        
        public override void Prepare(ViewModelNavigationParameters parameter)
        {
            // The first request, made by Initialize, counts as number one, so the wait and the
            // retry cap start from the moment this screen is prepared.
            _dateCodeRequested = DateTimeOffset.Now;
            _codeRequestedCount = 1;
            ResendTimerMessage = string.Empty;
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                // The continuation sets Code only when the listener task completed normally; a
                // faulted or cancelled task leaves Code as it is. The assignment is sent to the
                // main thread because Code raises PropertyChanged for the view.
                Mvx.IoCProvider.GetSingleton<ISmsListenerService>().GetSmsCode().ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion && t.Exception == null)
                    {
                        MainThread.BeginInvokeOnMainThread(() => { Code = t.Result; });
                    }
                });
            }

            _viewModelNavigationParameters = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // If this first request fails, OnGetCodeError takes the same wait-or-resend path as
            // the resend button; with the clock just set in Prepare, that normally starts the
            // countdown rather than sending again.
            await DataCall(dataFunc: DataService.GetPersonVerificationCode,
                onSuccess: OnGetCodeSuccess,
                onError: OnGetCodeError);
        }

        /// <summary>
        /// Each read of this property builds a new command.
        /// </summary>
        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(ValidateCode);

        private async Task ValidateCode()
        {
            // Invalid input stops here with CodeErrorMessage already set, so no request is sent.
            if (ValidateCodeInput())
            {
                var request = new PersonVerificationRequest {Code = Code};
                var personVerificationResponse = await DataCall(
                    dataFunc: (ct) => DataService.SubmitPersonVerificationCode(request,ct),
                    onSuccess: (r) => OnSubmitCodeSuccess(r),
                    onError: (e) => OnSubmitCodeError(e)
                );
            }
        }

        /// <summary>
        /// Returns true only for a non-blank code of exactly CodeLength characters. The old message
        /// is always cleared, and a new one is shown only when showMessage is true, so a silent
        /// check wipes the error without showing one. Example: "12345" sets message to
        /// CodeMustBeXNumbers formatted with 6 and returns false.
        /// </summary>
        private bool ValidateCodeInput(bool showMessage = true)
        {
            CodeErrorMessage = string.Empty;
            var message = string.Empty;
            if (string.IsNullOrWhiteSpace(Code))
            {
                message = Resources.PleaseEnterACode;
            }
            else if (Code.Length != CodeLength)
            {
                message = string.Format(Resources.CodeMustBeXNumbers, CodeLength);
            }

            if (showMessage)
            {
                CodeErrorMessage = message;
            }

            return string.IsNullOrWhiteSpace(message);
        }

        public IMvxAsyncCommand ResendCodeCommand => new MvxAsyncCommand(ResendCode);

        private async Task ResendCode()
        {
            // A well-formed code already entered is tried first, silently, as on the other code
            // screens; only a failed attempt, or no such code, takes the wait and the cap.
            if (ValidateCodeInput(false))
            {
                // A success on this silent submit moves on exactly as a normal submit does; a
                // failure goes to OnResendError instead of showing an error.
                var request = new PersonVerificationRequest {Code = Code};
                var resendResponse = await DataCall(
                    dataFunc: (ct) => DataService.SubmitPersonVerificationCode(request, ct),
                    onSuccess: (r) => OnSubmitCodeSuccess(r, true),
                    onError: OnResendError);
            }
            else
            {
                await StartCountdownAndResend();
            }
        }

        private async Task StartCountdownAndResend()
        {
            // Example: with the code requested at 0 s and resend pressed at 12 s, 12 < 30, so only
            // the countdown starts and nothing is sent.
            if ((DateTimeOffset.Now - _dateCodeRequested) < TimeSpan.FromSeconds(TotalSecondsToWait))
            {
                StartResendTimer();
            }
            else if (_codeRequestedCount > MaxResendRetries)
            {
                // The error screen receives TooManyRequests, for which it leaves resend disabled.
                await _navigationService.Navigate<PersonVerificationCodeErrorViewModel, (PasswordCodeStatus, ViewModelNavigationParameters)>((PasswordCodeStatus.TooManyRequests, _viewModelNavigationParameters));
            }
            else
            {
                // The clock and count are updated before the request, so a failed request still
                // uses up a retry and its error handler meets the wait instead of resending.
                _dateCodeRequested = DateTimeOffset.Now;
                _codeRequestedCount++;
                await DataCall(
                    dataFunc: DataService.GetPersonVerificationCode,
                    onSuccess: OnGetCodeSuccess,
                    onError: OnGetCodeError);

                // Code is cleared once the request returns, so a code typed for the previous
                // request is not submitted against the new one.
                Code = string.Empty;
            }
        }

        /// <summary>
        /// Picks the message text from the delivery method. A null response or any other method
        /// falls to the default and clears the description.
        /// </summary>
        private async Task OnGetCodeSuccess(PersonVerificationCodeResponse response)
        {
            switch (response?.Method)
            {
                case CommunicationMethod.Email:
                    WeSentYourCodeDescription = string.Format(Resources.WeSentYourCodeViaEmailTo, response.Contact);
                    break;
                case CommunicationMethod.Sms:
                    WeSentYourCodeDescription = string.Format(Resources.WeSentYourCodeViaSmsTo, response.Contact);
                    break;
                default:
                    WeSentYourCodeDescription = "";
                    break;
            }
        }
        
        private async Task OnGetCodeError(Exception e)
        {
            // The clock was reset just before the failed request, so this normally lands in the
            // countdown branch rather than requesting again.
            await StartCountdownAndResend();
        }
        
        private async Task OnResendError(Exception e)
        {
            // A failed silent submit of an entered code falls back to the ordinary wait-or-resend
            // path.
            await StartCountdownAndResend();
        }
        

        private async Task OnSubmitCodeSuccess(PersonVerificationResponse response,
            bool isSilentAttempt = false)
        {
            // Every successful submit, silent or not, navigates to the target view model type
            // stored in Prepare.
            await _navigationService.Navigate(_viewModelNavigationParameters.ViewModelType);
        }
        
        private async Task OnSubmitCodeError(Exception e, bool isSilentAttempt = false)
        {

            // When isSilentAttempt is true the failure is dropped without any message or
            // navigation.
            if (isSilentAttempt)
            {
                return;
            }

            // Only 429 and 401 responses change the screen; other status codes and non-API
            // exceptions leave it as it is.
            if (e is ApiException apiException)
            {
                if (apiException.StatusCode == HttpStatusCode.TooManyRequests)
                {
                    var status = PasswordCodeStatus.TooManyRequests;
                    await _navigationService.Navigate<PersonVerificationCodeErrorViewModel, (PasswordCodeStatus, ViewModelNavigationParameters)>((status, _viewModelNavigationParameters));
                }
                else if (apiException.StatusCode == HttpStatusCode.Unauthorized)
                {
                    CodeErrorMessage = Resources.NumberEnteredDoesNotMatchCode;
                }
            }
        }
        

        private async Task StartResendTimer()
        {
            // A running countdown has already set a message, so pressing resend again does not
            // start a second loop.
            if (string.IsNullOrWhiteSpace(ResendTimerMessage))
            {
                double secondsToWait;
                do
                {
                    // Example: requested at 0 s and started at 12.4 s gives 30 − 12.4 = 17.6
                    // seconds, shown as 17 because the cast truncates.
                    secondsToWait = TotalSecondsToWait - (DateTimeOffset.Now - _dateCodeRequested).TotalSeconds;
                    ResendTimerMessage = string.Format(Resources.PleaseWaitXSeconds, (int) secondsToWait);
                    await Task.Delay(TimeSpan.FromSeconds(1));
                    // The remaining time is worked out again after each one-second delay, so the
                    // loop ends once 30 real seconds have passed since the request, not after a
                    // fixed number of ticks.
                    secondsToWait = TotalSecondsToWait - (DateTimeOffset.Now - _dateCodeRequested).TotalSeconds;
                } while (secondsToWait > 0);

                // Continue to allow them to click resend = the repeat code logic above handles the 
                // scenario where they may have clicked clicked resend too quickly.
                ResendTimerMessage = string.Empty;
            }
        }
    }
}
