/*
 * Drives the first registration screen. It collects either an email address or a membership ID,
 * last name and date of birth, checks them locally, and submits them through DataService. Next
 * picks one of three paths: a direct register request when the fund skips 2FA selection, a fake
 * contact-method list in UI test mode, or a request for the member's contact methods. A successful
 * reply opens communication selection, code entry, or a no-communication screen, and a failed call
 * becomes ErrorText or AlertText. Editing a field clears its error text, and Initialize reads
 * biometric support and shows recent downtime alerts.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.ViewModels.SignIn;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Refit;
using Fusion.MobileHealthFund.Core.Models;
using System.Text.RegularExpressions;
using Fusion.MobileHealthFund.Core.ViewModels.ResetPassword;
using Fusion.MobileHealthFund.Core.Extensions;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    /// <summary>
    /// Marked for anonymous access, since the member has no account yet when this screen runs.
    /// Server calls go through the base class's DataCall and BackgroundDataCall, which take a
    /// success handler and, optionally, an error handler.
    /// </summary>
    [AllowAnonymousAccess]
    public class RegisterViewModel : BaseViewModel<ViewModelNavigationParameters>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IFingerprint _fingerprintService;
        /// <summary>
        /// Filled in by Next only after validation passes, then read back by the success handlers
        /// to build RegisterData. It is created once, so a retry overwrites the values from the
        /// previous attempt.
        /// </summary>
        public RegisterCommunicationRequest Model { get; } = new RegisterCommunicationRequest();
        /// <summary>
        /// Set by Prepare(parameter) and may stay null. When present, its target view model type
        /// and parameters are copied into RegisterData, so later screens receive them.
        /// </summary>
        private ViewModelNavigationParameters _viewModelNavigationParameters;
        private const string FundsScanningUrl = "";
        private AuthenticationType _authenticationType;
        /// <summary>
        /// Shared state for the new MFA flow. OnGetCommunicationsSuccess sets it before calling
        /// RequestCode, which dereferences it, and OnCodeRequestSuccess navigates with it. Calling
        /// RequestCode first would throw.
        /// </summary>
        private RegisterData _registerData;

        public RegisterViewModel(IBvmConstructor bvmConstructor, IFingerprint fingerprintService)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _fingerprintService = fingerprintService;
        }

        public override string Title => Resources.Register;

        public override string Subtitle => Resources.MembershipDetails;

        /// <summary>
        /// Funds on the new MFA register and reset-password flows show a different step list. This
        /// screen is always step 1 of whichever list applies.
        /// </summary>
        public override string[] Steps => UsesNewMfaRegisterAndResetPasswordFlows ? StepsHelper.RegisterWithMFAFlow : StepsHelper.Register;

        public override int CurrentStep => 1;

        public override string ScreenName => "register";

        /// <summary>
        /// A missing Authentication section counts as false, so membership ID, last name and date
        /// of birth are used by default.
        /// </summary>
        public bool RegisterWithEmail => FundConfiguration.Authentication?.UseEmailForRegisterAndResetPasswordValidation ?? false;

        private string _emailAddress;
        public string EmailAddress
        {
            get => _emailAddress;
            set
            {
                if (string.Equals(_emailAddress, value, StringComparison.Ordinal))
                {
                    return;
                }
                _emailAddress = value;
                RaisePropertyChanged(() => EmailAddress);
            }
        }

        private string _emailAddressErrorText;
        public string EmailAddressErrorText
        {
            get => _emailAddressErrorText;
            set
            {
                if (string.Equals(_emailAddressErrorText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _emailAddressErrorText = value;
                RaisePropertyChanged(() => EmailAddressErrorText);
            }
        }

        private string _membershipId;
        public string MembershipId
        {
            get => _membershipId;
            set
            {
                if (string.Equals(_membershipId, value, StringComparison.Ordinal))
                {
                    return;
                }
                _membershipId = value;
                // The stale error is cleared before the change notification, so the view sees the
                // new value with its error already reset.
                OnMembershipIdChanged();
                RaisePropertyChanged(() => MembershipId);
            }
        }

        private string _membershipIdErrorText;
        public string MembershipIdErrorText
        {
            get => _membershipIdErrorText;
            set
            {
                if (string.Equals(_membershipIdErrorText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _membershipIdErrorText = value;
                RaisePropertyChanged(() => MembershipIdErrorText);
            }
        }

        private string _lastName;
        public string LastName
        {
            get => _lastName;
            set
            {
                if (string.Equals(_lastName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _lastName = value;
                OnLastNameChanged();
                RaisePropertyChanged(() => LastName);
            }
        }

        private string _lastNameErrorText;
        public string LastNameErrorText
        {
            get => _lastNameErrorText;
            set
            {
                if (string.Equals(_lastNameErrorText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _lastNameErrorText = value;
                RaisePropertyChanged(() => LastNameErrorText);
            }
        }

        private DateTime? _dateOfBirth;
        public DateTime? DateOfBirth
        {
            get => _dateOfBirth;
            set
            {
                // Nullable Equals compares both HasValue and the value, so null to null returns
                // early and null to a date does not.
                if (_dateOfBirth.Equals(value))
                {
                    return;
                }
                _dateOfBirth = value;
                OnDateOfBirthChanged();
                RaisePropertyChanged(() => DateOfBirth);
            }
        }

        private string _dateOfBirthErrorText;
        public string DateOfBirthErrorText
        {
            get => _dateOfBirthErrorText;
            set
            {
                if (string.Equals(_dateOfBirthErrorText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _dateOfBirthErrorText = value;
                RaisePropertyChanged(() => DateOfBirthErrorText);
            }
        }

        /// <summary>
        /// Raw date text from the view, checked separately from DateOfBirth in
        /// ValidateDateOfBirthInput.
        /// </summary>
        private string _dateOfBirthText;
        public string DateOfBirthText
        {
            get => _dateOfBirthText;
            set
            {
                if (string.Equals(_dateOfBirthText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _dateOfBirthText = value;
                RaisePropertyChanged(() => DateOfBirthText);
            }
        }

        /// <summary>
        /// The configured minimum length is inserted into the localized requirements message.
        /// </summary>
        public string PasswordInfoText => string.Format(Resources.PasswordRequirementsDescription, GlobalSettings.PasswordMinLength);

        private bool _passwordHasError;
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

        public int PasswordMaxLength => 20;

        private bool _isBiometricAvailable;
        public bool IsBiometricAvailable
        {
            get => _isBiometricAvailable;
            set
            {
                if (_isBiometricAvailable == value)
                    return;

                _isBiometricAvailable = value;
                RaisePropertyChanged(() => IsBiometricAvailable);
            }
        }

        private string _biometricText;
        public string BiometricText
        {
            get => _biometricText;
            set
            {
                if (string.Equals(_biometricText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _biometricText = value;
                RaisePropertyChanged(() => BiometricText);
            }
        }

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(ViewModelNavigationParameters parameter)
        {
            _viewModelNavigationParameters = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            try
            {
                // Any failure in the fingerprint plugin is logged and treated as no biometrics, so
                // Initialize never fails because of it.
                var fingerprintAvailability = await _fingerprintService.GetAvailabilityAsync();
                // The authentication type is only asked for when the sensor reports Available;
                // every other availability state gives None.
                _authenticationType = (fingerprintAvailability == FingerprintAvailability.Available) ? await _fingerprintService.GetAuthenticationTypeAsync() : AuthenticationType.None;
            }
            catch (Exception e)
            {
                CrashService.LogException(e);
                _authenticationType = AuthenticationType.None;
            }

            // Runs in the background without cancellation and does not block the screen. It asks
            // for sign-in downtime alerts, which DowntimeAlertsReceived filters further.
            BackgroundDataCall(ct => DataService.GetDowntimeAlerts(AppFeature.SignIn, ct), CancellationToken.None, DowntimeAlertsReceived);
        }

        private async Task Next()
        {
            // Invalid input leaves the per-field error texts set and sends nothing.
            if (IsValid())
            {
                Model.LastName = LastName;
                Model.DateOfBirth = DateOfBirth;
                // In email mode the username is the email address; otherwise it is the membership
                // ID as typed.
                Model.Username = RegisterWithEmail ? EmailAddress : MembershipId.ToString(CultureInfo.InvariantCulture);

                // This path skips the contact-method list: one register request returns the chosen
                // communication, and OnRegisterSuccess goes straight to code entry.
                if (FundConfiguration.Authentication?.Skip2FASelectionScreen ?? false)
                {
                    var registerRequest = new RegisterRequest
                    {
                        Username = RegisterWithEmail ? EmailAddress : MembershipId.ToString(CultureInfo.InvariantCulture),
                        DateOfBirth = DateOfBirth,
                        LastName = LastName,
                        DevicePlatform = DeviceInfo.Platform.ToString()
                    };
                    await DataCall(ct => DataService.RegisterRequest(registerRequest, ct), OnRegisterSuccess, OnRegisterError);
                }
                else if (UITestHelper.IsFakeSubmit)
                {
                    // In UI test mode, a one-second delay stands in for the network and then
                    // returns a single email method.
                    await DataCall(ct => FakeRegisterCommunications(Model, ct), OnGetCommunicationsSuccess, OnGetCommunicationsError);
                }
                else
                {
                    await DataCall(ct => DataService.RegisterCommunications(Model, ct), OnGetCommunicationsSuccess, OnGetCommunicationsError);
                }
            }
        }

        /// <summary>
        /// Task.Delay honours the token, so cancelling the DataCall ends the fake call with a
        /// cancellation instead of returning the list.
        /// </summary>
        private async Task<IList<Communication>> FakeRegisterCommunications(RegisterCommunicationRequest request, CancellationToken cancellationToken)
        {
            await Task.Delay(1000, cancellationToken);
            return new List<Communication> { new Communication { Method = CommunicationMethod.Email } };
        }

        private async Task OnGetCommunicationsSuccess(IList<Communication> response)
        {
            // Set before anything else, so a later failure in OnGetCommunicationsError no longer
            // counts the fund as undetermined.
            UserSettings.IsFundDetermined = true;
            // Null and empty replies both go to the no-communication screen.
            if (response != null && response.Any())
            {
                var registerData = new RegisterData
                {
                    Username = Model.Username,
                    LastName = Model.LastName,
                    DateOfBirth = Model.DateOfBirth,
                    Communications = response
                };

                if (_viewModelNavigationParameters != null)
                {
                    registerData.ViewModelType = _viewModelNavigationParameters.ViewModelType;
                    if (_viewModelNavigationParameters.Parameters != null)
                    {
                        foreach (var parameter in _viewModelNavigationParameters.Parameters)
                        {
                            ((ICollection<KeyValuePair<string, string>>)registerData.Parameters).Add(parameter);
                        }
                    }
                }

                if (UsesNewMfaRegisterAndResetPasswordFlows)
                {
                    _registerData = registerData;
                    // The new flow does not show the selection screen. It requests a code at once
                    // through the first method returned, for example Email when that is the only
                    // entry.
                    await RequestCode(response.First());
                    return;
                }

                await _navigationService.Navigate<RegisterSelectCommunicationViewModel, RegisterData>(registerData);
            }
            else
            {
                await _navigationService.Navigate<RegisterNoCommunicationViewModel>();
            }
        }

        /// <summary>
        /// A null communication returns without setting the selection or calling the server.
        /// </summary>
        private async Task RequestCode(Communication communication)
        {
            if (communication == null)
            {
                return;
            }

            _registerData.SelectedCommunication = communication;
            var request = new RegisterRequest
            {
                Communication = _registerData.SelectedCommunication,
                Username = _registerData.Username,
                LastName = _registerData.LastName,
                DateOfBirth = _registerData.DateOfBirth,
                DevicePlatform = DeviceInfo.Platform.ToString()
            };

            if (UITestHelper.IsFakeSubmit)
            {
                // In test mode an empty RegisterResponse is returned immediately, so navigation to
                // code entry happens without a server call.
                await DataCall(async ct => await Task.FromResult(new RegisterResponse()), OnCodeRequestSuccess);
            }
            else
            {
                await DataCall(ct => DataService.RegisterRequest(request, ct), OnCodeRequestSuccess);
            }
        }

        private async Task OnCodeRequestSuccess(RegisterResponse response)
        {
            // RegisterData is passed where ResetPasswordData is expected, so the code entry view
            // model receives the registration details, including the selected communication.
            await _navigationService.Navigate<ResetPasswordCodeEntryViewModel, ResetPasswordData>(_registerData);
        }

        private async Task OnGetCommunicationsError(Exception e)
        {
            // Only ApiException carries a status code and content. Any other exception gives the
            // generic not-verified message.
            if (e is ApiException apiException)
            {
                bool showMfaSetupError = true;
                // While the fund is undetermined, the first failure switches to the secondary
                // fund, clears the system cache, resets the fund and reruns Next without showing
                // an error. A failure already on the secondary fund switches back and shows the
                // error.
                if (!string.IsNullOrWhiteSpace(FundsScanningUrl) && !UserSettings.IsFundDetermined)
                {
                    if (UserSettings.IsSecondaryFund)
                    {
                        UserSettings.IsSecondaryFund = false;
                        DataService.ClearSystemCache();
                        DataService.ResetFund();
                    }
                    else
                    {
                        UserSettings.IsSecondaryFund = true;
                        DataService.ClearSystemCache();
                        DataService.ResetFund();
                        await Next();
                        showMfaSetupError = false;
                    }
                }

                if (showMfaSetupError)
                {
                    // Status 429 is shown through AlertText rather than ErrorText.
                    if (apiException.StatusCode == HttpStatusCode.TooManyRequests)
                    {
                        AlertText = Resources.YouHaveMadeTooManyRequest;
                    }
                    else if (apiException.StatusCode < HttpStatusCode.InternalServerError && apiException.HasContent)
                    {
                        string message = GetApiErrorMessage(apiException);

                        if (string.IsNullOrWhiteSpace(message))
                        {
                            ErrorText = Resources.UnknownErrorMessage;
                        }
                        else
                        {
                            ErrorText = message;
                        }
                    }
                    else
                    {
                        ErrorText = Resources.DetailsNotVerified;
                    }
                }
            }
            else
            {
                ErrorText = Resources.DetailsNotVerified;
            }
        }

        private async Task OnRegisterSuccess(RegisterResponse response)
        {
            // Funds that require a mobile number reject a registration that returned email as the
            // method and show the no-communication screen instead.
            if (FundConfiguration.Authentication != null && FundConfiguration.Authentication.IsMobileNumberRequired)
            {
                if (response.Communication?.Method == CommunicationMethod.Email)
                {
                    await _navigationService.Navigate<RegisterNoCommunicationViewModel>();
                    return;
                }
            }

            // Unlike the communications path, no navigation parameters are copied here; only the
            // identity fields and the server-chosen communication go forward.
            var registerData = new RegisterData
            {
                Username = Model.Username,
                LastName = Model.LastName,
                DateOfBirth = Model.DateOfBirth,
                SelectedCommunication = response.Communication
            };
            await _navigationService.Navigate<ResetPasswordCodeEntryViewModel, ResetPasswordData>(registerData);
        }

        private async Task OnRegisterError(Exception e)
        {
            // A body is needed to read a server message. Other exceptions, or API errors without
            // content, show the unknown-error text.
            if (e is ApiException apiException && apiException.HasContent)
            {
                string message = GetApiErrorMessage(apiException);

                if (string.IsNullOrWhiteSpace(message))
                {
                    ErrorText = Resources.UnknownErrorMessage;
                }
                else
                {
                    ErrorText = message;
                }
            }
            else
            {
                ErrorText = Resources.UnknownErrorMessage;
            }

            // There is nothing to await, but the handler keeps the Task-returning shape that
            // DataCall expects.
            await Task.CompletedTask;
        }

        private bool IsValid()
        {
            // Email mode checks only the email field. The other three fields are ignored.
            if (RegisterWithEmail)
            {
                return ValidateEmailInput();
            }

            // All three validators run before the results are combined, so every invalid field
            // shows its error at once rather than stopping at the first.
            var validMembershipId = ValidateMembershipIdInput();
            var validLastName = ValidateLastNameInput();
            var validDateOfBirth = ValidateDateOfBirthInput();
            return validMembershipId && validLastName && validDateOfBirth;
        }

        private bool ValidateMembershipIdInput()
        {
            int membershipIdNumber;
            // The ID must parse as a 32-bit integer in the invariant culture. For example, "12345"
            // passes, while "12A45" or an eleven-digit number fails.
            if (string.IsNullOrWhiteSpace(MembershipId) || !int.TryParse(MembershipId, NumberStyles.Integer, CultureInfo.InvariantCulture, out membershipIdNumber))
            {
                MembershipIdErrorText = Resources.YouMustEnterAValidMembershipId;
            }
            else
            {
                MembershipIdErrorText = string.Empty;
            }
            // Validity is read back from the error text, so a method sets its message and decides
            // its result in one place.
            return string.IsNullOrWhiteSpace(MembershipIdErrorText);
        }

        private bool ValidateLastNameInput()
        {
            if (string.IsNullOrWhiteSpace(LastName))
            {
                LastNameErrorText = Resources.YouMustEnterALastName;
            }
            else
            {
                LastNameErrorText = string.Empty;
            }
            return string.IsNullOrWhiteSpace(LastNameErrorText);
        }

        private bool ValidateDateOfBirthInput()
        {
            if (DateOfBirth == null)
            {
                DateOfBirthErrorText = Resources.YouMustEnterADateOfBirth;
            }
            else if (DateOfBirth.Value.Date > DateTime.Today)
            {
                DateOfBirthErrorText = Resources.DateOfBirthMustNotBeInTheFutrue;
            }
            else
            {
                DateOfBirthErrorText = string.Empty;
            }

            // further validation
            if (!string.IsNullOrWhiteSpace(DateOfBirthText) &&
               !DateTime.TryParseExact(DateOfBirthText, "dd/MM/yyyy", null, DateTimeStyles.AdjustToUniversal, out var _))
                return false;

            return string.IsNullOrWhiteSpace(DateOfBirthErrorText);
        }

        private bool ValidateEmailInput()
        {
            // A blank address is rejected before the regex runs.
            if (string.IsNullOrWhiteSpace(EmailAddress) || !IsValidEmail(EmailAddress))
            {
                EmailAddressErrorText = Resources.YouMustEnterAValidEmailAddress;
            }
            else
            {
                EmailAddressErrorText = string.Empty;
            }
            return string.IsNullOrWhiteSpace(EmailAddressErrorText);
        }

        private bool IsValidEmail(string email)
        {
            var pattern = "^([\\w\\.\\-]+)@([\\w\\-]+)((\\.[\\w\\-]+)*\\.\\w{2,})$";
            // With the two-second timeout, an over-long match throws RegexMatchTimeoutException
            // instead of stalling the UI.
            return Regex.IsMatch(email, pattern, RegexOptions.None, TimeSpan.FromSeconds(2));
        }

        private void DowntimeAlertsReceived(IList<DowntimeAlert> downtimeAlerts)
        {
            if (downtimeAlerts != null && downtimeAlerts.Any())
            {
                // use only the latest downtime alert and only if it happened in the last 8 mins and feature is sign-in or register
                var downtimeAlert = downtimeAlerts.Where(d => (d.AppFeatureEnum == AppFeature.SignIn || d.AppFeatureEnum == AppFeature.Register) && DateTimeOffset.Now.AddMinutes(-8) < d.DateTriggered)
                    .OrderByDescending(d => d.DateTriggered).FirstOrDefault();

                // The null-conditional covers the case where no alert passes the filter. Only a
                // non-blank message replaces ErrorText.
                if (!string.IsNullOrWhiteSpace(downtimeAlert?.Message))
                {
                    ErrorText = downtimeAlert.Message;
                }
            }
        }

        private void OnMembershipIdChanged()
        {
            // Each setter calls a handler like this one, so editing a field clears its error, and
            // the field stays clean until the next Next runs validation again.
            if (!string.IsNullOrEmpty(MembershipIdErrorText))
            {
                MembershipIdErrorText = string.Empty;
            }
        }

        private void OnLastNameChanged()
        {
            if (!string.IsNullOrEmpty(LastNameErrorText))
            {
                LastNameErrorText = string.Empty;
            }
        }

        private void OnDateOfBirthChanged()
        {
            if (!string.IsNullOrEmpty(DateOfBirthErrorText))
            {
                DateOfBirthErrorText = string.Empty;
            }
        }
    }
}
