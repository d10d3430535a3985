/*
 * Runs the security-code screen for both the register and reset-password flows, choosing the flow
 * from the runtime type of the parameter given to Prepare. Prepare must run first. It stores the
 * flow data, starts the resend clock and, on Android, fills Code from an incoming SMS. NextCommand
 * checks the code's format, sends it to the matching validate endpoint and routes the reply to
 * that flow's success or error handler. Those handlers either navigate onward or set
 * CodeErrorMessage. ResendCodeCommand first tries the typed code silently, then applies a
 * 30-second wait and a retry cap before it requests a new code.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using Fusion.MobileHealthFund.Core.ViewModels.SignIn;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Refit;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.ResetPassword
{
    [AllowAnonymousAccess]
    public class ResetPasswordCodeEntryViewModel : BaseViewModel<ResetPasswordData>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// The exact number of characters ValidateCodeInput requires; the characters themselves are
        /// not checked here.
        /// </summary>
        public int CodeLength { get; } = 6;
        
        /// <summary>
        /// Prepare sets only one of these two fields, depending on the flow, and the other stays
        /// null, so each handler reads only its own flow's field.
        /// </summary>
        private ResetPasswordData _resetPasswordData;
        private RegisterData _registerData;
        /// <summary>
        /// Time of the latest code request, set in Prepare and after each successful resend; both
        /// the 30-second wait and the countdown are measured from it.
        /// </summary>
        private DateTimeOffset _dateCodeRequested;
        /// <summary>
        /// Count of code requests, with the initial request counted as 1 in Prepare and each resend
        /// adding one.
        /// </summary>
        private int _codeRequestedCount;
        private const double TotalSecondsToWait = 30;
        /// <summary>
        /// The count starts at 1 and is checked before it is incremented, so resends go through at
        /// counts 1 and 2 and two new codes can be requested; the next attempt, at count 3, opens
        /// the error screen.
        /// </summary>
        private const int MaxResendRetries = 2;

        public ResetPasswordCodeEntryViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => IsFromRegister ? Resources.Register : Resources.ForgotPassword;
        public override string Subtitle => Resources.SecurityCode;

        /// <summary>
        /// The flow and the MFA flag pick one of four step lists; IsFromRegister's setter notifies
        /// Steps because the first choice depends on it.
        /// </summary>
        public override string[] Steps => IsFromRegister
            ? UsesNewMfaRegisterAndResetPasswordFlows
                ? StepsHelper.RegisterWithMFAFlow
                : StepsHelper.Register
            : UsesNewMfaRegisterAndResetPasswordFlows
                ? StepsHelper.ResetPasswordWithMFAFlow
                : StepsHelper.ResetPassword;

        public override int CurrentStep => UsesNewMfaRegisterAndResetPasswordFlows ? 2 : 3;
        public override string ScreenName => "reset_password_code_entry";

        private string _code;

        public string Code
        {
            get => _code;
            set
            {
                if (_code == value) return;
                _code = value;
                RaisePropertyChanged(nameof(Code));
            }
        }

        private string _codeErrorMessage;

        public string CodeErrorMessage
        {
            get => _codeErrorMessage;
            set
            {
                if (_codeErrorMessage == value) return;
                _codeErrorMessage = value;
                RaisePropertyChanged(nameof(CodeErrorMessage));
            }
        }

        private string _resendTimerMessage;

        public string ResendTimerMessage
        {
            get => _resendTimerMessage;
            set
            {
                if (_resendTimerMessage == value) return;
                _resendTimerMessage = value;
                // ShowResendButton is derived from this message, so it is notified too: an empty
                // message shows the button and any countdown text hides it.
                RaisePropertyChanged(nameof(ShowResendButton));
                RaisePropertyChanged(nameof(ResendTimerMessage));
            }
        }

        private bool _isFromRegister;
        public bool IsFromRegister
        {
            get => _isFromRegister;
            set
            {
                if (_isFromRegister == value)
                    return;

                _isFromRegister = value;
                // Title, Steps and both masked-communication properties depend on the flow, so
                // bindings are told to re-read each of them.
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(Steps));
                RaisePropertyChanged(nameof(ShowMaskedCommunication));
                RaisePropertyChanged(nameof(MaskedCommunication));
                RaisePropertyChanged(nameof(IsFromRegister));
            }
        }

        /// <summary>
        /// Each flow reads its own configuration flag, and a missing Authentication section counts
        /// as false.
        /// </summary>
        public bool ShowMaskedCommunication => !IsFromRegister
            ? FundConfiguration.Authentication?.ResetPasswordShowsMaskedCommunications ?? false
            : FundConfiguration.Authentication?.RegisterShowsMaskedCommunications ?? false;
        public string MaskedCommunication => !IsFromRegister
            ? _resetPasswordData?.SelectedCommunication?.Contact
            : _registerData?.SelectedCommunication?.Contact;

        public string ResetPasswordBodyDescription => UsesNewMfaRegisterAndResetPasswordFlows ? Resources.EnterAOneTimeSecurityCodeToConfirmYourIdentity : Resources.WeSentYourCodeDescription;

        private string _weSentYourCodeDescription;
        public string WeSentYourCodeDescription
        {
            get => _weSentYourCodeDescription;
            private set
            {
                if (_weSentYourCodeDescription == value)
                    return;

                _weSentYourCodeDescription = value;
                RaisePropertyChanged(nameof(WeSentYourCodeDescription));
            }
        }

        public bool WeSentYourCodeDescriptionVisible => UsesNewMfaRegisterAndResetPasswordFlows || true;
        public bool ShowResendButton => string.IsNullOrEmpty(ResendTimerMessage);

        public override void Prepare(ResetPasswordData parameter)
        {
            // Starts the resend clock when the screen is prepared, so the first resend is allowed
            // 30 seconds after this point.
            _dateCodeRequested = DateTimeOffset.Now;
            _codeRequestedCount = 1;
            ResendTimerMessage = string.Empty;

            // On Android an SMS listener may supply the code. Code is set only when the listener
            // task ran to completion, and on the main thread because the setter raises
            // PropertyChanged for bound UI.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                var smsListenerService = Mvx.IoCProvider.GetSingleton<ISmsListenerService>();
                smsListenerService.GetSmsCode().ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion &&
                        t.Exception == null)
                    {
                        MainThread.BeginInvokeOnMainThread(() => Code = t.Result);
                    }
                });
            }

            // A RegisterData arrives typed as ResetPasswordData, so its runtime type decides the
            // flow; for any other parameter IsFromRegister stays false.
            if (parameter is RegisterData)
            {
                IsFromRegister = true;
                _registerData = (RegisterData)parameter;
            }
            else
            {
                _resetPasswordData = parameter;
            }

            // The new-flow text depends only on the first entry of Communications, so that list
            // needs at least one item; the other branch uses SelectedCommunication instead.
            if (FundConfiguration.Authentication.UsesNewMfaRegisterAndResetPasswordFlows)
            {
                WeSentYourCodeDescription = parameter.Communications[0].Method == CommunicationMethod.Sms
                    ? Resources.SentCodeViaSMS
                    : Resources.SentCodeViaEmail;
            }
            else
            {
                // Example: an SMS contact masked as "12" formats the resource with "SMS to a phone
                // number ending in 12.". A blank or missing masked contact falls back to a generic
                // prompt.
                var maskedContact = parameter.SelectedCommunication?.MaskContact;
                if (!string.IsNullOrWhiteSpace(maskedContact))
                {
                    WeSentYourCodeDescription =
                        parameter.SelectedCommunication.Method == CommunicationMethod.Sms
                            ? string.Format(Resources.WeSentYourCodeDescription, "SMS to a phone number ending in " + maskedContact + ".")
                            : string.Format(Resources.WeSentYourCodeDescription, "email to " + maskedContact);
                }
                else
                {
                    WeSentYourCodeDescription = Resources.PleaseEnterTheCodeYouReceived;
                }
            }
        }

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(ValidateCode);
        public IMvxAsyncCommand ResendCodeCommand => new MvxAsyncCommand(ResendCode);

        private async Task ValidateCode()
        {
            // Bad input stops here with CodeErrorMessage already set, so no request is sent.
            if (!ValidateCodeInput())
                return;

            if (IsFromRegister)
            {
                var registerValidate = new RegisterValidate
                {
                    Username = _registerData.Username,
                    Code = Code
                };

                // When UITestHelper.IsFakeSubmit is set, a local function replaces the server call
                // and returns a Valid status with a fixed token, so the success path runs without
                // a network request.
                if (UITestHelper.IsFakeSubmit)
                {
                    Task<PasswordValidateCodeResponse> PasswordValidateCode(CancellationToken ct) =>
                        Task.FromResult(new PasswordValidateCodeResponse
                        {
                            CodeStatus = PasswordCodeStatus.Valid,
                            Token = "Test"
                        });

                    await DataCall(PasswordValidateCode,
                        result => OnSuccessForRegister(result),
                        ex => OnErrorForRegister(ex));
                }
                else
                {
                    await DataCall(ct => DataService.RegisterValidateCode(registerValidate, ct),
                        result => OnSuccessForRegister(result),
                        ex => OnErrorForRegister(ex));
                }
            }
            else
            {
                var resetPasswordValidate = new ResetPasswordValidate
                {
                    Username = _resetPasswordData.Username,
                    Code = Code
                };

                // Same test switch for the reset flow, producing a Valid reset response.
                if (UITestHelper.IsFakeSubmit)
                {
                    Task<ResetPasswordValidateCodeResponse> ResetPasswordValidateCode(CancellationToken ct) =>
                        Task.FromResult(new ResetPasswordValidateCodeResponse { CodeStatus = ResetPasswordCodeStatus.Valid, Token = "Test" });

                    await DataCall(ResetPasswordValidateCode,
                        result => OnSuccess(result),
                        ex => OnError(ex));
                }
                else
                {
                    await DataCall(ct => DataService.ResetPasswordValidateCode(resetPasswordValidate, ct),
                        result => OnSuccess(result),
                        ex => OnError(ex));
                }
            }
        }

        /// <summary>
        /// Clears the previous error first, so with showMessage false the field ends up empty even
        /// when the input is rejected. Example: "12345" fails the length check, and the message is
        /// formatted with 6; null or whitespace gets the empty-code message. Returns true only when
        /// no error was chosen.
        /// </summary>
        private bool ValidateCodeInput(bool showMessage = true)
        {
            CodeErrorMessage = string.Empty;

            var errorMessage = string.Empty;
            if (string.IsNullOrWhiteSpace(Code))
                errorMessage = Resources.PleaseEnterACode;
            else if (Code.Length != CodeLength)
                errorMessage = string.Format(Resources.CodeMustBeXNumbers, CodeLength);

            if (showMessage)
                CodeErrorMessage = errorMessage;

            return string.IsNullOrWhiteSpace(errorMessage);
        }

        private async Task OnSuccess(ResetPasswordValidateCodeResponse response, bool isSilentAttempt = false)
        {
            if (response != null)
            {
                // In a silent attempt started by a resend, only a Valid status is acted on. Other
                // statuses return before CodeStatus is recorded, which leaves the screen
                // unchanged.
                if (isSilentAttempt && response.CodeStatus != ResetPasswordCodeStatus.Valid)
                    return;

                // The status is stored before navigating so that the error screen receives it
                // inside _resetPasswordData.
                _resetPasswordData.CodeStatus = response.CodeStatus;
                // Expired opens the error screen, Invalid stays here with a message, and Valid
                // moves to the submit screen with the username and the returned token; any other
                // status does nothing.
                switch (response.CodeStatus)
                {
                    case ResetPasswordCodeStatus.Expired:
                        await _navigationService.Navigate<ResetPasswordCodeErrorViewModel, ResetPasswordData>(_resetPasswordData);
                        break;
                    case ResetPasswordCodeStatus.Invalid:
                        CodeErrorMessage = Resources.NumberEnteredDoesNotMatchCode;
                        break;
                    case ResetPasswordCodeStatus.Valid:
                        await _navigationService.Navigate<ResetPasswordSubmitViewModel, (string username, string token)>((_resetPasswordData.Username, response.Token));
                        break;
                }
            }
        }

        private async Task OnError(Exception e, bool isSilentAttempt = false)
        {
            // Silent attempts ignore every failure, so the resend logic continues regardless.
            if (isSilentAttempt)
                return;

            // Only Refit ApiExceptions with HTTP 429 or 401 have a visible effect; other statuses
            // and other exception types are dropped here. A 429 is recorded as TooManyRequests and
            // opens the same error screen as an expired code.
            if (e is ApiException apiException)
            {
                if (apiException.StatusCode == HttpStatusCode.TooManyRequests)
                {
                    _resetPasswordData.CodeStatus = ResetPasswordCodeStatus.TooManyRequests;
                    await _navigationService.Navigate<ResetPasswordCodeErrorViewModel, ResetPasswordData>(_resetPasswordData);
                }
                else if (apiException.StatusCode == HttpStatusCode.Unauthorized)
                {
                    CodeErrorMessage = Resources.NumberEnteredDoesNotMatchCode;
                }
            }
        }

        /// <summary>
        /// Handles the register flow the same way as OnSuccess, but stores RegisterCodeStatus and,
        /// for a valid code, passes _registerData on to the password-entry step together with the
        /// username and token.
        /// </summary>
        private async Task OnSuccessForRegister(PasswordValidateCodeResponse response, bool isSilentAttempt = false)
        {
            if (response != null)
            {
                if (isSilentAttempt && response.CodeStatus != PasswordCodeStatus.Valid)
                    return;

                _registerData.RegisterCodeStatus = response.CodeStatus;
                switch (response.CodeStatus)
                {
                    case PasswordCodeStatus.Expired:
                        await _navigationService.Navigate<RegisterPasswordCodeErrorViewModel, RegisterData>(_registerData);
                        break;
                    case PasswordCodeStatus.Invalid:
                        CodeErrorMessage = Resources.NumberEnteredDoesNotMatchCode;
                        break;
                    case PasswordCodeStatus.Valid:
                        await _navigationService.Navigate<RegisterEnterPasswordViewModel, (string username, string token, ViewModelNavigationParameters)>((_registerData.Username, response.Token, _registerData));
                        break;
                }
            }
        }

        /// <summary>
        /// Handles register-flow failures the same way as OnError, marking RegisterCodeStatus and
        /// opening the register code-error screen on a 429.
        /// </summary>
        private async Task OnErrorForRegister(Exception e, bool isSilentAttempt = false)
        {
            if (isSilentAttempt)
                return;

            if (e is ApiException apiException)
            {
                if (apiException.StatusCode == HttpStatusCode.TooManyRequests)
                {
                    _registerData.RegisterCodeStatus = PasswordCodeStatus.TooManyRequests;
                    await _navigationService.Navigate<RegisterPasswordCodeErrorViewModel, RegisterData>(_registerData);
                }
                else if (apiException.StatusCode == HttpStatusCode.Unauthorized)
                {
                    CodeErrorMessage = Resources.NumberEnteredDoesNotMatchCode;
                }
            }
        }

        /// <summary>
        /// Both branches follow the same order: a silent check of the typed code, then the wait
        /// check, then the retry cap, and finally a new request.
        /// </summary>
        private async Task ResendCode()
        {
            if (IsFromRegister)
            {
                await ResendCodeForRegister();
            }
            else
            {
                await ResendCodeForResetPassword();
            }
        }

        private async Task ResendCodeForRegister()
        {
            // If a well-formed code is already typed, it is checked first without showing
            // messages. A Valid reply lets the success handler navigate on, and the resend is
            // skipped. Any other result falls through to the resend rules.
            if (ValidateCodeInput(false))
            {
                var registerValidate = new RegisterValidate
                {
                    Username = _registerData.Username,
                    Code = Code
                };

                var validateCodeResult = await DataCall(ct => DataService.RegisterValidateCode(registerValidate, ct),
                    result => OnSuccessForRegister(result, true),
                    ex => OnErrorForRegister(ex, true));

                if (validateCodeResult?.CodeStatus == PasswordCodeStatus.Valid)
                    return;
            }

            // Within 30 seconds of the last request no code is sent and a countdown starts
            // instead. Example: a tap 12 seconds after the request shows a wait of 18 seconds.
            if (DateTimeOffset.Now - _dateCodeRequested < TimeSpan.FromSeconds(TotalSecondsToWait))
            {
                StartResendTimer();
                return;
            }

            // The cap is checked only after the wait has passed, so a rapid tap shows the
            // countdown rather than the error screen.
            if (_codeRequestedCount > MaxResendRetries)
            {
                _registerData.RegisterCodeStatus = PasswordCodeStatus.TooManyRequests;
                await _navigationService.Navigate<RegisterPasswordCodeErrorViewModel, RegisterData>(_registerData);
                return;
            }

            var request = new RegisterRequest
            {
                Communication = _registerData.SelectedCommunication,
                Username = _registerData.Username,
                LastName = _registerData.LastName,
                DateOfBirth = _registerData.DateOfBirth,
                DevicePlatform = DeviceInfo.Platform.ToString()
            };
            // After a new code is requested, the typed code is cleared and both the clock and the
            // count advance, so the next resend waits another 30 seconds.
            await DataCall(ct => DataService.RegisterRequest(request, ct));
            Code = string.Empty;
            _dateCodeRequested = DateTimeOffset.Now;
            _codeRequestedCount++;
        }

        private async Task ResendCodeForResetPassword()
        {
            // Same silent check as the register flow, using the reset endpoint and handlers.
            if (ValidateCodeInput(false))
            {
                var resetPasswordValidate = new ResetPasswordValidate
                {
                    Username = _resetPasswordData.Username,
                    Code = Code
                };

                var validateCodeResult = await DataCall(ct => DataService.ResetPasswordValidateCode(resetPasswordValidate, ct),
                    result => OnSuccess(result, true),
                    ex => OnError(ex, true));

                if (validateCodeResult?.CodeStatus == ResetPasswordCodeStatus.Valid)
                    return;
            }

            // Same 30-second wait rule as the register flow.
            if (DateTimeOffset.Now - _dateCodeRequested < TimeSpan.FromSeconds(TotalSecondsToWait))
            {
                StartResendTimer();
                return;
            }

            // Same retry cap, recorded as TooManyRequests in the reset data before the error
            // screen opens.
            if (_codeRequestedCount > MaxResendRetries)
            {
                _resetPasswordData.CodeStatus = ResetPasswordCodeStatus.TooManyRequests;
                await _navigationService.Navigate<ResetPasswordCodeErrorViewModel, ResetPasswordData>(_resetPasswordData);
                return;
            }

            var request = new ResetPasswordRequest
            {
                Communication = _resetPasswordData.SelectedCommunication,
                Username = _resetPasswordData.Username,
                LastName = _resetPasswordData.LastName,
                DateOfBirth = _resetPasswordData.DateOfBirth,
                DevicePlatform = DeviceInfo.Platform.ToString()
            };
            // Requests a fresh reset code, then resets the typed code, the clock and the count as
            // in the register flow.
            await DataCall(ct => DataService.ResetPasswordRequest(request, ct));
            Code = string.Empty;
            _dateCodeRequested = DateTimeOffset.Now;
            _codeRequestedCount++;
        }

        private async Task StartResendTimer()
        {
            // Returns at once while a countdown message is showing, so repeated taps do not start
            // a second loop.
            if (!string.IsNullOrWhiteSpace(ResendTimerMessage)) return;

            double totalSecondsLeft;
            do
            {
                // The remaining time is recomputed from the stored request time on every pass
                // instead of being decremented, so a delay that runs long does not skew it. The
                // cast truncates, so 17.6 seconds shows as 17.
                totalSecondsLeft = TotalSecondsToWait - (DateTimeOffset.Now - _dateCodeRequested).TotalSeconds;
                ResendTimerMessage = string.Format(Resources.PleaseWaitXSeconds, (int)totalSecondsLeft);
                await Task.Delay(TimeSpan.FromSeconds(1));
                // The remaining time is recomputed after the delay so the loop ends as soon as it
                // reaches zero or below, rather than waiting one more second.
                totalSecondsLeft = TotalSecondsToWait - (DateTimeOffset.Now - _dateCodeRequested).TotalSeconds;
            } while (totalSecondsLeft > 0);

            // Clearing the message makes ShowResendButton true again and lets a later call start a
            // new countdown.
            ResendTimerMessage = string.Empty;
        }
    }
}
