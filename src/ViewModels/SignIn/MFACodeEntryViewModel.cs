/*
 * Runs the second step of sign-in, where the user enters a one-time security code sent by SMS or
 * email. Prepare receives the MfaHelper holding the pending MFA token, OOB code, authenticator
 * details and post-login target, and Initialize builds the "we sent your code" text from it.
 * Submitting calls SignInWithMFA; on success the view model chooses between biometrics setup,
 * member selection, trusted-device prompts or the root screen, and on failure it maps HTTP status
 * codes to messages. Resending is limited by a 30-second wait, shown as a per-second countdown,
 * and by a request counter. Each new challenge stores the fresh OOB code in the shared MfaHelper
 * for the next sign-in attempt.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Extensions;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Plugin.Fingerprint.Abstractions;
using Refit;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.SignIn
{
    [AllowAnonymousAccess]
    public class MFACodeEntryViewModel : BaseViewModel<MfaHelper>
    {
        readonly IMvxNavigationService _navigationService;
        readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Expected code length; ValidateCodeInput checks only the length, not whether the
        /// characters are digits, so "12345" (5 characters) fails and "abcdef" passes.
        /// </summary>
        public int CodeLength { get; } = 6;

        private MfaHelper _mfaHelper;
        private ViewModelNavigationParameters _viewModelNavigationParameters;
        private AuthenticationType _authenticationType;

        /// <summary>
        /// Time of the latest code request, set in Prepare and after each resend; both the resend
        /// gate and the countdown measure from it.
        /// </summary>
        private DateTimeOffset _dateCodeRequested;
        /// <summary>
        /// Starts at 1 for the code sent before this screen and rises after each resend, so resends
        /// happen at counts 1 and 2 and the next allowed attempt, at count 3, opens the
        /// too-many-requests screen.
        /// </summary>
        private int _codeRequestedCount;

        private const double TotalSecondsToWait = 30;
        private const int MaxResendRetries = 2;

        public MFACodeEntryViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Passes a hint naming SignInViewModel to the navigation service's presentation change
            // each time this view appears.
            var hint = new CloseViewModelsPresentationHint();
            hint.ViewModelTypes.Add(typeof(SignInViewModel));
            _navigationService.ChangePresentation(hint);
        }

        public override string Subtitle => Resources.SecurityCode;
        public override string ScreenName => "mfa_code_entry";

        #region Properties

        string code;
        public string Code
        {
            get => code;
            set
            {
                if (string.Equals(code, value, StringComparison.Ordinal))
                    return;
                code = value;
                RaisePropertyChanged(() => Code);
            }
        }

        string codeErrorMessage;
        public string CodeErrorMessage
        {
            get => codeErrorMessage;
            set
            {
                if (string.Equals(codeErrorMessage, value, StringComparison.Ordinal))
                    return;
                codeErrorMessage = value;
                RaisePropertyChanged(() => CodeErrorMessage);
            }
        }

        string resendTimerMessage;
        public string ResendTimerMessage
        {
            get => resendTimerMessage;
            set
            {
                if (string.Equals(resendTimerMessage, value, StringComparison.Ordinal))
                    return;
                resendTimerMessage = value;
                // ShowResendButton depends on this value, so its change is raised too; the button
                // is hidden while any countdown text is showing.
                RaisePropertyChanged(() => ShowResendButton);
                RaisePropertyChanged(() => ResendTimerMessage);
            }
        }

        public bool ShowResendButton => string.IsNullOrEmpty(ResendTimerMessage);

        string weSentYourCodeDescription;
        public string WeSentYourCodeDescription
        {
            get => weSentYourCodeDescription;
            private set
            {
                if (string.Equals(weSentYourCodeDescription, value, StringComparison.Ordinal))
                    return;
                weSentYourCodeDescription = value;
                RaisePropertyChanged(() => WeSentYourCodeDescription);
            }
        }

        #endregion

        #region Prepare/Initialize

        public override void Prepare(MfaHelper parameter)
        {
            // Treats the moment of preparation as the first code request, so the resend countdown
            // starts from here.
            _dateCodeRequested = DateTimeOffset.Now;
            _codeRequestedCount = 1;
            ResendTimerMessage = string.Empty;

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                // On Android only, waits for an incoming SMS code; the result is applied only when
                // the task ran to completion without an exception.
                Mvx.IoCProvider.GetSingleton<ISmsListenerService>().GetSmsCode().ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion && t.Exception == null)
                    {
                        // Code raises a bound property change, so it is set on the main thread
                        // rather than on the continuation's thread.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Code = t.Result;
                        });

                    }
                });
            }

            _mfaHelper = parameter;
            _viewModelNavigationParameters = _mfaHelper.ViewModelNavigationParameters;
            _authenticationType = _mfaHelper.AuthenticationType;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Only the exact string "sms" selects the phone wording; any other channel value is
            // described as email.
            if (_mfaHelper.MfaAuthenticator_OobChannel == "sms")
            {
                // Shows just the last three characters of the authenticator name, e.g. a name
                // ending "…678" gives "ending in 678".
                var lastThreeCharsOfPhone = _mfaHelper.MfaAuthenticator_Name.GetLast(3);
                WeSentYourCodeDescription = string.Format(Resources.WeSentYourCodeDescription, $"SMS to a phone number ending in {lastThreeCharsOfPhone}.");
            }
            else
            {
                WeSentYourCodeDescription = string.Format(Resources.WeSentYourCodeDescription, $"email to {_mfaHelper.MfaAuthenticator_Name}");
            }
        }

        #endregion

        #region Commands

        public IMvxAsyncCommand NextCommand
        {
            get
            {
                // Each read of the property returns a new command instance wrapping the same
                // method.
                return new MvxAsyncCommand(ValidateCode);
            }
        }

        public IMvxAsyncCommand ResendCodeCommand
        {
            get
            {
                return new MvxAsyncCommand(ResendCode);
            }
        }

        public IMvxAsyncCommand CancelInWebCommand
        {
            get
            {
                return new MvxAsyncCommand(CancelInWeb);
            }
        }

        #endregion

        #region Private methods

        private async Task ValidateCode()
        {
            if (ValidateCodeInput())
            {
                await DataCall(token => DataService.SignInWithMFA(_mfaHelper.Username, _mfaHelper.MfaToken, _mfaHelper.OobCode, Code, token),
                                OnSignInSuccess, OnSignInError);
            }
        }

        private bool ValidateCodeInput(bool showMessage = true)
        {
            // Clears any earlier error first, so with showMessage false the field ends up without
            // an error message even when input is invalid.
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

            // Valid exactly when no message was chosen: the code is non-blank and has CodeLength
            // characters.
            return string.IsNullOrWhiteSpace(message);
        }

        private async Task OnSignInSuccess()
        {
            // Marks the fund as determined before any branch is taken, so it holds for both new
            // and returning users.
            UserSettings.IsFundDetermined = true;

            _analyticsService.LogEvent("mfa_code_sign_in_successful");

            var personId = await UserSettings.GetPersonId();

            // A non-positive stored person id or an unregistered flag is treated as a first
            // sign-in on this device.
            if (personId <= 0 || !UserSettings.HasRegistered)
            {
                UserSettings.HasRegistered = true;
                Authentication.IsAuthenticated = true;

                if (_authenticationType != AuthenticationType.None) // if biometrics are available on the device
                {
                    await _navigationService.Navigate<BiometricsViewModel, (AuthenticationType authenticationType, ViewModelNavigationParameters viewModelNavigationParameters, bool biometricIsAlreadyRegisteredOnAnotherUser)>((_authenticationType, _viewModelNavigationParameters, false));
                }
                else
                {
                    // Without biometrics, membership is fetched to decide whether the user must
                    // pick which person to act as.
                    var membership = await DataCall(DataService.GetMembership);

                    if (membership?.People != null && membership.People.Count > 1)
                    {
                        if (_viewModelNavigationParameters != null)
                        {
                            await _navigationService.Navigate<MemberSelectionViewModel, ViewModelNavigationParameters>(_viewModelNavigationParameters);
                        }
                        else
                        {
                            await _navigationService.Navigate<MemberSelectionViewModel>();
                        }
                    }
                    else
                    {
                        // A single-person or empty membership stores that person's id, or 0 when
                        // none is returned.
                        personId = membership?.People?.FirstOrDefault()?.PersonId ?? 0;
                        await UserSettings.SetPersonId(personId);

                        BackgroundDataCall(DataService.UpdateDeviceDetails);

                        await _navigationService.Navigate<RootViewModel>();
                        // A short pause after the root screen is shown before the deep-link target
                        // is pushed on top of it.
                        await Task.Delay(100);

                        if (_viewModelNavigationParameters != null)
                        {
                            await _navigationService.Navigate(_viewModelNavigationParameters.ViewModelType);
                        }
                    }
                }
            }
            else
            {
                Authentication.IsAuthenticated = true;
                BackgroundDataCall(DataService.UpdateDeviceDetails);

                // Returning users with biometrics may be offered the trusted-device screen unless
                // they opted out of that prompt.
                if (_authenticationType != AuthenticationType.None && !UserSettings.DontShowSignInFasterAgain)
                {
                    // When the remember-me token is saved by default, the prompt is shown only if
                    // biometric login is not already set up, with the flag passed as false.
                    if (FundConfiguration.Authentication.MfaRememberMeTokenSavedByDefault)
                    {
                        if (!UserSettings.HasBiometricLogin)
                        {
                            await _navigationService.Navigate<TrustedDeviceViewModel, (ViewModelNavigationParameters viewModelNavigationParameters, bool biometricIsAlreadyRegisteredOnAnotherUser)>((_viewModelNavigationParameters, false));
                            // Returning here leaves this view model open; the trusted-device
                            // screen takes over the rest of the flow.
                            return;
                        }
                    }
                    else if (!UserSettings.HasUserTurnedOnRememberMfa)
                    {
                        // Otherwise the prompt appears until the user turns on remember-MFA, and
                        // the flag passed is true when biometric login is not set up.
                        await _navigationService.Navigate<TrustedDeviceViewModel, (ViewModelNavigationParameters viewModelNavigationParameters, bool biometricIsAlreadyRegisteredOnAnotherUser)>((_viewModelNavigationParameters, !UserSettings.HasBiometricLogin));
                        return;
                    }
                }

                // Root navigation here happens only on an Unknown platform and when the sign-in
                // did not come from a web-session expiry.
                if (DeviceInfo.Platform == DevicePlatform.Unknown && _viewModelNavigationParameters?.IsFromWebExpire != true)
                {
                    await _navigationService.Navigate<RootViewModel>();
                }

                await Task.Delay(100);

                // The explicit comparison with false skips the target both for null parameters and
                // for web-expiry sign-ins.
                if (_viewModelNavigationParameters != null && _viewModelNavigationParameters.IsFromWebExpire == false)
                {
                    await _navigationService.Navigate(_viewModelNavigationParameters.ViewModelType);
                }

                // Closing this view model is the final step on the returning-user path once any
                // target screen has been shown.
                await _navigationService.Close(this);
            }
        }

        private async Task OnSignInError(Exception e)
        {
            _analyticsService.LogEvent("mfa_code_sign_in_unsuccessful");

            // Exceptions that are not ApiException only produce the analytics event; no message is
            // set.
            if (e is ApiException apiException)
            {
                switch (apiException.StatusCode)
                {
                    // The default label is written first, but C# matches the specific status cases
                    // regardless of order.
                    default:
                        // Client errors with a body show the server's message, or a generic
                        // unknown message if it is blank; server errors or empty bodies show the
                        // sign-in error text.
                        if (apiException.StatusCode < HttpStatusCode.InternalServerError && apiException.HasContent)
                        {
                            var errorMessage = GetApiErrorMessage(apiException);

                            if (string.IsNullOrWhiteSpace(errorMessage))
                            {
                                ErrorText = Resources.UnknownErrorMessage;
                            }
                            else
                            {
                                ErrorText = errorMessage;
                            }
                        }
                        else
                        {
                            ErrorText = Resources.ErrorSigningIn;
                        }
                        break;
                    case HttpStatusCode.TooManyRequests:
                        var success = await _navigationService.Navigate<RegisterPasswordCodeErrorViewModel, RegisterData>(new RegisterData
                        {
                            RegisterCodeStatus = PasswordCodeStatus.TooManyRequests
                        });
                        break;
                    case HttpStatusCode.Forbidden:
                        ErrorText = Resources.SignInForbiddenMessage;
                        break;
                    case HttpStatusCode.Unauthorized:
                        // A wrong code is reported under the code field rather than in the general
                        // error text.
                        CodeErrorMessage = Resources.MFACodeNotMatchError;
                        break;
                }
            }
        }

        private async Task ResendCode()
        {
            // If the field already holds a well-formed code, resend first tries to sign in with
            // it, silently; only when that fails does OnResendError fall through to the resend
            // logic.
            if (ValidateCodeInput(false))
            {
                await DataCall(token => DataService.SignInWithMFA(_mfaHelper.Username, _mfaHelper.MfaToken, _mfaHelper.OobCode, Code, token),
                                OnSignInSuccess, OnResendError);
                return;
            }

            await StartCountdownAndResend();
        }

        private async Task StartCountdownAndResend()
        {
            // Example: a code requested 12 seconds ago is still inside the 30-second wait, so only
            // the countdown starts and nothing is sent.
            if ((DateTimeOffset.Now - _dateCodeRequested) < TimeSpan.FromSeconds(TotalSecondsToWait))
            {
                StartResendTimer();
            }
            else if (_codeRequestedCount > MaxResendRetries)
            {
                var registerData = new RegisterData
                {
                    RegisterCodeStatus = PasswordCodeStatus.TooManyRequests,
                };

                var success = await _navigationService.Navigate<RegisterPasswordCodeErrorViewModel, RegisterData>(registerData);
            }
            else
            {
                var request = new MfaChallengeRequest
                {
                    AuthenticatorId = _mfaHelper.MfaAuthenticator_Id,
                    ChallengeType = _mfaHelper.MfaAuthenticator_AuthenticatorType,
                    MfaToken = _mfaHelper.MfaToken,
                };

                // Requests a new challenge for the same authenticator; the success handler
                // replaces the OOB code that later sign-in attempts send.
                await DataCall(token => DataService.MfaChallenge(request, token), OnMFAChallengeSuccess, OnMFAChallengeError);

                // These run after the challenge call whatever its outcome, so a failed request
                // still clears the field, restarts the wait and counts as a request.
                Code = string.Empty;
                _dateCodeRequested = DateTimeOffset.Now;
                _codeRequestedCount++;
            }
        }

        private async Task OnResendError(Exception e)
        {
            await StartCountdownAndResend();
        }

        private async Task CancelInWeb()
        {
            await _navigationService.Close(this);
        }

        private async Task OnMFAChallengeSuccess(MfaChallengeResponse response)
        {
            // Later SignInWithMFA calls read OobCode from the shared helper, so the newly entered
            // code is checked against this challenge.
            _mfaHelper.OobCode = response.OobCode;
            await Task.CompletedTask;
        }

        private async Task OnMFAChallengeError(Exception e)
        {
            // Clears the busy state before messages are set so the screen becomes usable again.
            IsBusy = false;

            if (e is ApiException apiException)
            {
                var code = apiException.StatusCode;

                switch (code)
                {
                    // Only the default branch exists, using the same client-error and server-error
                    // message rules as sign-in errors.
                    default:
                        if (code < HttpStatusCode.InternalServerError && apiException.HasContent)
                        {
                            var errorMessage = GetApiErrorMessage(apiException);

                            if (string.IsNullOrWhiteSpace(errorMessage))
                            {
                                ErrorText = Resources.UnknownErrorMessage;
                            }
                            else
                            {
                                ErrorText = errorMessage;
                            }
                        }
                        else
                        {
                            ErrorText = Resources.ErrorSigningIn;
                        }
                        break;
                }
            }

            await Task.CompletedTask;
        }

        private async Task StartResendTimer()
        {
            // A countdown already in progress leaves a non-empty message, so a second call does
            // nothing instead of starting a parallel loop.
            if (string.IsNullOrWhiteSpace(ResendTimerMessage))
            {
                // Despite its name, this variable holds the seconds remaining; e.g. a request 12.4
                // seconds ago gives 30 − 12.4 = 17.6, shown as 17.
                var elapsedSeconds = TotalSecondsToWait - (DateTimeOffset.Now - _dateCodeRequested).TotalSeconds;
                while (elapsedSeconds > 0)
                {
                    // The int cast truncates, so the last displayed value is 0 while under one
                    // second remains.
                    ResendTimerMessage = string.Format(Resources.PleaseWaitXSeconds, (int)elapsedSeconds);
                    await Task.Delay(TimeSpan.FromSeconds(1));
                    elapsedSeconds = TotalSecondsToWait - (DateTimeOffset.Now - _dateCodeRequested).TotalSeconds;
                }
                // Emptying the message ends the countdown and makes ShowResendButton true again.
                ResendTimerMessage = string.Empty;
            }
        }

        #endregion
    }
}
