/*
 * Runs the sign-in screen. It restores a saved username, works out which biometric sensor can be
 * used, and checks typed credentials. It then signs in with the credentials or with a stored
 * refresh token through DataService and moves on to the next screen. Both sign-in paths go through
 * SignIn, which a one-slot semaphore runs one at a time, and pass their outcome to
 * OnSignInSuccess, OnSignInError or OnTokenError. A 403 that carries an MFA token starts a second
 * chain: authenticators are fetched, then a selection screen, a single challenge followed by code
 * entry, or a no-communication screen. The parameters stored by Prepare decide where navigation
 * goes after success.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Refit;
using Xamarin.Essentials;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.ViewModels.ResetPassword;
using Fusion.MobileHealthFund.Core.ViewModels.SignIn;
using Fusion.MobileHealthFund.Core.ViewModels.ChangePassword;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    /// <summary>
    /// Takes optional navigation parameters that name a follow-on destination. Only the end of the
    /// success path in OnSignInSuccess closes it with a SignInResult, and that result has IsSuccess
    /// set to true.
    /// </summary>
    [AllowAnonymousAccess]
    public class SignInViewModel : BaseViewModel<ViewModelNavigationParameters, SignInResult>
    {
        private readonly MvvmCross.Navigation.IMvxNavigationService            _navigationService;
        private readonly Services                       .IAnalyticsService     _analyticsService;
        private readonly IFingerprint                                          _fingerprintService;
        private readonly IDeepLinkHelper                                       _deepLinkHelper;
                  /// <summary>
                  /// Holds the usable biometric kind found in Initialize, or None when no sensor is
                  /// available or the check throws. It decides whether a first sign-in goes to
                  /// biometric setup, and it is passed on to the MFA screens.
                  /// </summary>
                  AuthenticationType                                           _authenticationType;
        /// <summary>
        /// Set by Prepare and read after sign-in to choose the follow-on screen, member selection
        /// or deep link. It stays null when no parameters were given.
        /// </summary>
        private          ViewModelNavigationParameters                         _viewModelNavigationParameters;
        /// <summary>
        /// Has a single slot, so only one SignIn body runs at a time, even when SignInCommand
        /// starts overlapping executions.
        /// </summary>
        private SemaphoreSlim _signInSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// When this is non-blank, SignIn and OnSignInError run their secondary-fund reset and
        /// retry logic. When it is blank, those branches are skipped.
        /// </summary>
        private const string SecondaryFundCode = "";

        public SignInViewModel(IBvmConstructor      bvmConstructor,
                               IFingerprint         fingerprintService,
                               IDeepLinkHelper      deepLinkHelper)                                                   : base(bvmConstructor)
        {
            _navigationService    = bvmConstructor.NavigationService;
            _analyticsService     = bvmConstructor.AnalyticsService;
            _fingerprintService   = fingerprintService;
            _deepLinkHelper       = deepLinkHelper;
        }

        public override string Title                => Resources.SignIn;
        public override string ScreenName           => "sign_in";

        string _username;
        public string Username
        {
            get                  => _username;
            set
            {
                // The equality guard stops OnUsernameChanged and the change notification from
                // running when a binding writes back the same text.
                if (string.Equals(_username, value)) return;
                _username        = value;
                OnUsernameChanged();
                RaisePropertyChanged(() => Username);
            }
        }

        string _usernameErrorText;
        public string UsernameErrorText
        {
            get                  => _usernameErrorText;
            set
            {
                if (string.Equals(_usernameErrorText, value)) return;
                _usernameErrorText = value;
                RaisePropertyChanged(() => UsernameErrorText);
            }
        }

        string _password;
        public string Password
        {
            get                  => _password;
            set
            {
                if (string.Equals(_password, value)) return;
                _password        = value;
                OnPasswordChanged();
                RaisePropertyChanged(() => Password);
            }
        }

        string _passwordErrorText;
        public string PasswordErrorText
        {
            get                  => _passwordErrorText;
            set
            {
                if (string.Equals(_passwordErrorText, value)) return;
                _passwordErrorText = value;
                RaisePropertyChanged(() => PasswordErrorText);
            }
        }

        bool _useBiometric;
        public bool UseBiometric
        {
            get                  => _useBiometric;
            private set
            {
                if (_useBiometric == value) return;
                _useBiometric    = value;
                RaisePropertyChanged(() => UseBiometric);
            }
        }

        public bool TermsAndConditionsVisible       => true;

        /// <summary>
        /// Uses null-conditional access, so a missing Authentication configuration yields false
        /// rather than throwing.
        /// </summary>
        public bool UsernameIsEmail                 => FundConfiguration.Authentication?.UseEmailForUsername == true;

        MfaAuthenticator _mfaAuthenticatorField;
        /// <summary>
        /// Holds the single authenticator picked in OnMFASuccess so that OnMFAChallengeSuccess can
        /// copy its details into the code-entry parameters.
        /// </summary>
        MfaAuthenticator _mfaAuthenticator
        {
            get                  => _mfaAuthenticatorField;
            set
            {
                if (Equals(_mfaAuthenticatorField, value)) return;
                _mfaAuthenticatorField   = value;
                RaisePropertyChanged(() => _mfaAuthenticator);
            }
        }

        string _mfaTokenField;
        /// <summary>
        /// Holds the MFA token taken from a 403 response so that the later MFA callbacks can
        /// forward it.
        /// </summary>
        string _mfaToken
        {
            get                  => _mfaTokenField;
            set
            {
                if (string.Equals(_mfaTokenField, value)) return;
                _mfaTokenField   = value;
                RaisePropertyChanged(() => _mfaToken);
            }
        }

        public IMvxAsyncCommand SignInCommand
        {
            get
            {
                // The third argument allows concurrent executions, so repeated taps are not
                // blocked by the command; _signInSemaphore makes them run one after another
                // instead.
                return (new MvxAsyncCommand(() => SignIn(false), null, true));
            }
        }

        public IMvxAsyncCommand ValidateBiometricsCommand
        {
            get
            {
                // Concurrent executions are disallowed here, so a second biometric prompt cannot
                // start while one is still pending.
                return (new MvxAsyncCommand(ValidateBiometrics, null, false));
            }
        }

        public IMvxAsyncCommand ForgotPasswordCommand
        {
            get
            {
                return new MvxAsyncCommand(ForgotPassword);
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            var username = await UserSettings.GetUsername();

            // In membership-number mode with no saved username, the stored membership id is used
            // instead. For example, 12345 becomes "12345", while 0 or less gives an empty string.
            if (!FundConfiguration.Authentication.UseEmailForUsername && string.IsNullOrWhiteSpace(username))
            {
                var membershipId = await UserSettings.GetMembershipId();
                username = membershipId > 0
                    ? membershipId.ToString(CultureInfo.InvariantCulture)
                    : string.Empty;
            }

            // The restored value is assigned only if it suits the current mode. For example, a
            // stored "abc" in membership mode fails int parsing, so Username stays unset.
            if (FundConfiguration.Authentication.UseEmailForUsername && !string.IsNullOrWhiteSpace(username) && IsValidEmail(username))
            {
                Username = username;
            }
            else if (!FundConfiguration.Authentication.UseEmailForUsername && !string.IsNullOrWhiteSpace(username) && int.TryParse(username, NumberStyles.Integer, CultureInfo.InvariantCulture, out var memberId))
            {
                Username = username;
            }

            try
            {
                // Asks for the authentication type only when the availability check reports
                // Available; otherwise the type is None.
                _authenticationType = await _fingerprintService.GetAvailabilityAsync(false) == FingerprintAvailability.Available
                    ? await _fingerprintService.GetAuthenticationTypeAsync()
                    : AuthenticationType.None;
            }
            catch (Exception ex)
            {
                // A failing sensor query is logged and treated as having no biometrics, so
                // Initialize still completes.
                CrashService.LogException(ex);
                _authenticationType = AuthenticationType.None;
            }

            // Biometric sign-in is offered only when the user has registered, has turned on
            // biometric login, and has a usable sensor.
            UseBiometric = UserSettings.HasRegistered && UserSettings.HasBiometricLogin && _authenticationType != AuthenticationType.None;

            // Fetches downtime alerts for the sign-in feature in the background. Any alert is
            // reported through DowntimeAlertsReceived, which may overwrite ErrorText.
            this.BackgroundDataCall(ct => DataService.GetDowntimeAlerts(AppFeature.SignIn, ct), CancellationToken.None, DowntimeAlertsReceived);

            // Fetches the terms and conditions in the background only when the device platform is
            // Unknown.
            if (DeviceInfo.Platform == DevicePlatform.Unknown)
            {
                this.BackgroundDataCall(ct => DataService.GetTermsAndConditions(CancellationToken.None), CancellationToken.None);
            }
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(ViewModelNavigationParameters parameter)
        {
            _viewModelNavigationParameters = parameter;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Asks the presenter to close any open register, reset-password or change-password
            // success screens once sign-in is showing.
            var closeHint = new CloseViewModelsPresentationHint();
            closeHint.ViewModelTypes.Add(typeof(RegisterSuccessViewModel));
            closeHint.ViewModelTypes.Add(typeof(ResetPassword.ResetPasswordSubmitSuccessViewModel));
            closeHint.ViewModelTypes.Add(typeof(ChangePassword.ChangePasswordSuccessViewModel));

            _navigationService.ChangePresentation(closeHint);
        }

        private async Task ValidateBiometrics()
        {
            if (UseBiometric)
            {
                // On iOS, no biometric prompt is raised here; the call goes straight to a
                // refresh-token sign-in.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    await SignIn(true);
                }
                else
                {
                    var title = string.Concat("Verify your biometrics.", Environment.NewLine, "Let's get you signed in.");
                    // Turning off alternative authentication means only a biometric match can pass
                    // this prompt.
                    var authenticationConfiguration = new AuthenticationRequestConfiguration("Secure login", title) { AllowAlternativeAuthentication = false };
                    var result = await _fingerprintService.AuthenticateAsync(authenticationConfiguration);

                    if (!result.Authenticated)
                    {
                        // A failed or cancelled prompt hides the biometric option, so the user
                        // must then type a password.
                        UseBiometric = false;
                    }
                    else
                    {
                        await SignIn(true);
                    }
                }
            }
        }

        private async Task SignIn(bool useToken, bool isRetry = false)
        {
            // Waits for the single slot. The finally block releases it even when a data call
            // throws.
            await _signInSemaphore.WaitAsync();
            try
            {
                if (useToken)
                {
                    await Task.Delay(150);

                    IsBusy = true;
                    // The token path skips IsValid entirely. On success it shares OnSignInSuccess
                    // with the password path, but failures go to OnTokenError.
                    await DataCall(DataService.SignInWithRefreshToken, OnSignInSuccess, OnTokenError);
                    IsBusy = false;
                }
                else if (IsValid())
                {
                    IsBusy = true;

                    // On a first attempt, a username that differs from the stored membership id
                    // clears the fund flags and resets the fund. For example, stored 12345 with
                    // typed 67890 causes a reset, but typed 12345 does not.
                    if (!string.IsNullOrWhiteSpace(SecondaryFundCode) && !isRetry)
                    {
                        var membershipId = await UserSettings.GetMembershipId();
                        if (!Username.Equals(membershipId.ToString(CultureInfo.InvariantCulture)))
                        {
                            UserSettings.IsFundDetermined = false;
                            UserSettings.IsSecondaryFund = false;
                            DataService.ResetFund();
                        }
                    }

                    await DataCall(ct => DataService.SignIn(Username, Password, ct), OnSignInSuccess, OnSignInError);
                    IsBusy = false;
                }
            }
            finally
            {
                _signInSemaphore.Release();
            }
        }

        private async Task OnSignInSuccess()
        {
            // Clears any earlier error and marks the fund as determined before navigation starts.
            ErrorText = string.Empty;
            UserSettings.IsFundDetermined = true;
            _analyticsService.LogEvent("sign_in_successful");
            IsBusy = false;

            var personId = await UserSettings.GetPersonId();

            // Takes the first-time path when no person id is stored (0 or less) or the user has
            // not registered yet.
            if(personId <= 0 || !UserSettings.HasRegistered)
            {
                UserSettings.HasRegistered = true;
                Authentication.IsAuthenticated = true;

                if (_authenticationType != AuthenticationType.None)
                {
                    // When biometrics are available, control goes to the biometric setup screen
                    // and returns early, so Close below is not reached on this path.
                    await _navigationService.Navigate<BiometricsViewModel, (AuthenticationType authenticationType, ViewModelNavigationParameters viewModelNavigationParameters, bool isFromSignIn)>((_authenticationType, _viewModelNavigationParameters, false));
                    return;
                }

                var membership = await DataCall(DataService.GetMembership);

                // With zero or one person on the membership, that person (or id 0 if there is
                // none) is stored and the app opens directly. With two or more people, the user
                // must pick one first.
                if (membership?.People == null || membership.People.Count <= 1)
                {
                    personId = membership?.People?.FirstOrDefault()?.PersonId ?? 0;
                    await UserSettings.SetPersonId(personId);

                    BackgroundDataCall(DataService.UpdateDeviceDetails);

                    await _navigationService.Navigate<RootViewModel>();

                    // Opens the root screen first, then any requested target on top of it after a
                    // 100 ms pause.
                    await Task.Delay(100);

                    if (_viewModelNavigationParameters != null)
                    {
                        await _navigationService.Navigate(_viewModelNavigationParameters.ViewModelType);
                    }
                }
                else
                {
                    if (_viewModelNavigationParameters != null)
                    {
                        // Forwards the navigation parameters to member selection when they exist,
                        // so that screen can continue to the target.
                        await _navigationService.Navigate<MemberSelectionViewModel, ViewModelNavigationParameters>(_viewModelNavigationParameters);
                    }
                    else
                    {
                        await _navigationService.Navigate<MemberSelectionViewModel>();
                    }
                }
            }
            else
            {
                Authentication.IsAuthenticated = true;
                BackgroundDataCall(DataService.UpdateDeviceDetails);

                // Opens the root screen unless the platform is Unknown and the sign-in was not
                // caused by a web session expiring.
                if(DeviceInfo.Platform != DevicePlatform.Unknown || _viewModelNavigationParameters?.IsFromWebExpire == true)
                {
                    await _navigationService.Navigate<RootViewModel>();
                }

                await Task.Delay(100);

                // Uses the deep link only when parameters exist and IsFromWebExpire is false; null
                // parameters make the comparison false, so no deep link is followed.
                if (_viewModelNavigationParameters?.IsFromWebExpire == false)
                {
                    await _deepLinkHelper.NavigationToDeeplink(_viewModelNavigationParameters);
                }
            }
            await Close(new SignInResult() { IsSuccess = true });
        }

        private async Task OnSignInError(Exception e)
        {
            IsBusy = false;

            if (e is ApiException apiException)
            {
                switch (apiException.StatusCode)
                {
                    case System.Net.HttpStatusCode.Unauthorized:
                        // Runs the secondary-fund fallback. The first 401 switches to the
                        // secondary fund and retries, and a 401 while already on the secondary
                        // fund switches back and shows the normal error.
                        if(!string.IsNullOrWhiteSpace(SecondaryFundCode) && !UserSettings.IsFundDetermined)
                        {
                            if (UserSettings.IsSecondaryFund)
                            {
                                UserSettings.IsSecondaryFund = false;
                                DataService.ClearSystemCache();
                                DataService.ResetFund();
                                ErrorText = Resources.SignInErrorMessage;
                            }
                            else
                            {
                                UserSettings.IsSecondaryFund = true;
                                DataService.ClearSystemCache();
                                DataService.ResetFund();
                                // The retry calls SignIn, which waits on the same semaphore that
                                // this call still holds, so the slot is released before the retry.
                                _signInSemaphore.Release();
                                await SignIn(false, true);
                            }
                            return;
                        }
                        else
                        {
                            if (FundConfiguration.Authentication?.UseSignInErrorMessagesFromApi == true && apiException.HasContent)
                            {
                                var errorMessage = GetApiErrorMessage(apiException);
                                ErrorText = string.IsNullOrWhiteSpace(errorMessage) ? Resources.SignInErrorMessage : errorMessage;
                            }
                            else
                            {
                                // Shows a delay hint if the password changed less than three
                                // minutes ago. For example, a change two minutes back gives
                                // SignInPasswordDelayMessage; one four minutes back gives the
                                // plain error.
                                ErrorText = DateTimeOffset.Now - UserSettings.ChangedPasswordDate < TimeSpan.FromMinutes(3) ? Resources.SignInPasswordDelayMessage : Resources.SignInErrorMessage;
                            }
                        }
                        break;

                    case System.Net.HttpStatusCode.Forbidden:
                        // A 403 that carries an MFA token leads to the authenticator fetch instead
                        // of an error message; a 403 without a token shows the forbidden message.
                        string MFAToken = MFARequired(apiException);
                        if (MFAToken != null)
                        {
                            UserSettings.IsFundDetermined = true;
                            _mfaToken = MFAToken;
                            await this.DataCall(ct => DataService.MfaGetAuthenticators(MFAToken, ct), OnMFASuccess, OnMFAError);
                        }
                        else
                        {
                            ErrorText = Resources.SignInForbiddenMessage;
                        }
                        break;

                    case (System.Net.HttpStatusCode)429:
                        ErrorText = Resources.TooManySignInAttempts;
                        break;

                    default:
                        // Status codes below 500 that have a body show the API's own message, or a
                        // generic one if that message is blank; 5xx responses and empty bodies
                        // show ErrorSigningIn.
                        if(apiException.StatusCode < HttpStatusCode.InternalServerError && apiException.HasContent)
                        {
                            var errorMessage = GetApiErrorMessage(apiException);
                            ErrorText = string.IsNullOrWhiteSpace(errorMessage) ? Resources.UnknownErrorMessage : errorMessage;
                        }
                        else
                        {
                            ErrorText = Resources.ErrorSigningIn;
                        }
                        break;
                }
                // After any handled API failure, a sign-in still on the secondary fund with the
                // fund undetermined is switched back to the primary fund.
                if (!string.IsNullOrWhiteSpace(SecondaryFundCode) && !UserSettings.IsFundDetermined && UserSettings.IsSecondaryFund)
                {
                    UserSettings.IsSecondaryFund = false;
                    DataService.ClearSystemCache();
                    DataService.ResetFund();
                }
            }
            else
            {
                ErrorText = Resources.ErrorSigningIn;
            }

            await Task.CompletedTask;
        }

        private async Task OnMFASuccess (IList<MfaAuthenticator> mfaAuthenticators)
        {
            // With more than one authenticator, the user chooses one on the selection screen. With
            // exactly one, a challenge is sent at once. With none, the no-communication screen
            // opens.
            if (mfaAuthenticators.Count > 1)
            {
                var mfaViewModelNavigationParameters = new MfaHelper()
                {
                    Username = Username,
                    AvailableMfaAuthenticators = mfaAuthenticators,
                    MfaToken = _mfaToken,
                    ViewModelNavigationParameters = _viewModelNavigationParameters,
                    AuthenticationType = _authenticationType
                };

                await _navigationService.Navigate<MFACodeDeliverySelectionViewModel, MfaHelper>(mfaViewModelNavigationParameters);
            }
            else if (mfaAuthenticators.Count > 0)
            {
                _mfaAuthenticator = mfaAuthenticators.First();
                var request = new MfaChallengeRequest()
                {
                    AuthenticatorId = _mfaAuthenticator.Id,
                    ChallengeType = _mfaAuthenticator.AuthenticatorType,
                    MfaToken = _mfaToken
                };
                await this.DataCall(ct => DataService.MfaChallenge(request, ct), OnMFAChallengeSuccess, OnMFAError);
            }
            else
            {
                await _navigationService.Navigate<MfaNoCommunicationViewModel>();
            }
        }

        private async Task OnMFAError (Exception e)
        {
            IsBusy = false;

            // Only an ApiException sets ErrorText here; any other exception just clears IsBusy.
            if (e is ApiException apiException)
            {
                switch (apiException.StatusCode)
                {
                    default:
                        if (apiException.StatusCode < HttpStatusCode.InternalServerError && apiException.HasContent)
                        {
                            var errorMessage = GetApiErrorMessage(apiException);
                            ErrorText = string.IsNullOrWhiteSpace(errorMessage) ? Resources.UnknownErrorMessage : errorMessage;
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

        private async Task OnMFAChallengeSuccess(MfaChallengeResponse mfaChallengeResponse)
        {
            // Copies the chosen authenticator, the MFA token and the challenge's OOB code so that
            // the code-entry screen can finish the sign-in.
            var mfaViewModelNavigationParameters = new MfaHelper()
            {
                Username = Username,
                MfaAuthenticator_AuthenticatorType = _mfaAuthenticator.AuthenticatorType,
                MfaAuthenticator_Id = _mfaAuthenticator.Id,
                MfaAuthenticator_Name = _mfaAuthenticator.Name,
                MfaAuthenticator_OobChannel = _mfaAuthenticator.OobChannel,
                MfaToken = _mfaToken,
                OobCode = mfaChallengeResponse.OobCode,
                ViewModelNavigationParameters = _viewModelNavigationParameters,
                AuthenticationType = _authenticationType
            };
            await _navigationService.Navigate<MFACodeEntryViewModel, MfaHelper>(mfaViewModelNavigationParameters);
        }

        private async Task OnTokenError(Exception e)
        {
            IsBusy = false;

            // Refresh-token failures follow the MFA flow only on a 403 with a non-blank token;
            // every other failure just switches biometric sign-in off.
            if (e is ApiException apiException && apiException.StatusCode == HttpStatusCode.Forbidden)
            {
                string MFAToken = MFARequired(apiException);
                if (MFAToken != null && !string.IsNullOrWhiteSpace(MFAToken))
                {
                    UserSettings.IsFundDetermined = true;
                    _mfaToken = MFAToken;
                    await this.DataCall(ct => DataService.MfaGetAuthenticators(MFAToken, ct), OnMFASuccess, OnMFAError);
                }
                else
                {
                    UseBiometric = false;
                }
            }
            else
            {
                UseBiometric = false;
            }
        }

        private bool IsValid()
        {
            // Both validators are called before the results are combined, so the username and
            // password errors are both updated in one pass instead of short-circuiting after the
            // first failure.
            var validUsername = ValidateUsernameInput();
            var validPassword = ValidatePasswordInput();

            return validUsername && validPassword;
        }

        private bool ValidateUsernameInput()
        {
            if (FundConfiguration.Authentication != null && FundConfiguration.Authentication.UseEmailForUsername)
            {
                UsernameErrorText = IsValidEmail(Username) ? string.Empty : Resources.YouMustEnterAValidEmailAddress;
            }
            else 
            {
                // Membership mode accepts only text that parses as an integer in the invariant
                // culture. For example, "12a" and whitespace are rejected.
                if (string.IsNullOrWhiteSpace(Username) ||
                   !int.TryParse(Username, NumberStyles.Integer, CultureInfo.InvariantCulture, out var membershipId))
                {
                    UsernameErrorText = Resources.YouMustEnterAValidMembershipId;
                }
                else
                {
                    UsernameErrorText = string.Empty;
                }
            }



            // Valid means the error text was cleared, so the returned result always matches what
            // the screen shows.
            return string.IsNullOrWhiteSpace(UsernameErrorText);
        }

        private bool ValidatePasswordInput()
        {
            if (string.IsNullOrWhiteSpace(Password))
            {
                PasswordErrorText = Resources.YouMustEnterAPassword;
            }
            else
            {
                PasswordErrorText = string.Empty;
            }

            return string.IsNullOrWhiteSpace(PasswordErrorText);
        }

        private async Task ForgotPassword()
        {
            await CloseCommand.ExecuteAsync(null);// Close Login screen
            await _navigationService.Navigate<ResetPasswordVerificationViewModel>();
        }

        private void DowntimeAlertsReceived(IList<DowntimeAlert> downtimeAlerts)
        {
            if (downtimeAlerts != null && downtimeAlerts.Any())
            {
                // Keeps only sign-in alerts triggered within the last 8 minutes and takes the
                // newest. For example, one 10 minutes old is ignored even if it is the only alert.
                var alert = downtimeAlerts
                    .Where(d => d.AppFeatureEnum == AppFeature.SignIn && DateTimeOffset.Now.AddMinutes(-8) < d.DateTriggered)
                    .OrderByDescending(d => d.DateTriggered)
                    .FirstOrDefault();

                if (!string.IsNullOrWhiteSpace(alert?.Message))
                {
                    ErrorText = alert.Message;
                }
            }
        }

        private bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            // The pattern needs word characters, dots or hyphens before the @, a domain label, and
            // at least one dotted segment, with the last segment two or more word characters long.
            // The two-second timeout limits how long the regex may run on long input.
            const string MatchEmailPattern = @"^([\w\.\-]+)@([\w\-]+)((\.[\w\-]+)*\.\w{2,})$";
            return Regex.IsMatch(email, MatchEmailPattern, RegexOptions.None, TimeSpan.FromSeconds(2));
        }

        private void OnUsernameChanged()
        {
            // Typing clears the error, but emptying the field leaves the last error text in place
            // until the next validation.
            if (!string.IsNullOrEmpty(Username))
            {
                UsernameErrorText = string.Empty;
            }
        }

        private void OnPasswordChanged()
        {
            if (!string.IsNullOrEmpty(Password))
            {
                PasswordErrorText = string.Empty;
            }
        }
    }
}
