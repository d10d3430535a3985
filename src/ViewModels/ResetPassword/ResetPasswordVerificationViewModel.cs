/*
 * First step of password reset. It collects the member's identifying details into Model, validates
 * them and asks the server how a reset code can be delivered. Fund configuration chooses between
 * validating an email address alone or a membership id, last name and date of birth. It also
 * chooses between requesting a reset directly or first fetching the member's communication
 * options. The success handlers route to code entry, communication selection or a no-communication
 * screen. The error handlers turn API failures into ErrorText or AlertText. resetPasswordData is
 * filled by the communications handler and read later by OnSendCodeSuccess, so that order must
 * hold.
 */
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.ViewModels.SignIn;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Refit;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.ResetPassword
{
    [AllowAnonymousAccess]
    public class ResetPasswordVerificationViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// This is filled by Initialize and read by OpenEmail, which does nothing when it or its
        /// email address is missing.
        /// </summary>
        private FundContactDetails _fundContactDetails;
        private string _emailAddressErrorText, _membershipIdErrorText, _lastNameErrorText, _dateOfBirthErrorText;

        /// <summary>
        /// The view binds to this single request object. Username holds either an email address or
        /// a membership id, depending on ResetPasswordValidateWithEmail, and is validated
        /// accordingly.
        /// </summary>
        public ResetPasswordCommunicationRequest Model { get; }= new ResetPasswordCommunicationRequest();

        /// <summary>
        /// This is set only when the communications request returns at least one entry.
        /// OnSendCodeSuccess navigates with this field, so it must be assigned before SendMFACode
        /// runs.
        /// </summary>
        private ResetPasswordData resetPasswordData;
        public ResetPasswordVerificationViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {

            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.ForgotPassword;
        public override string ScreenName => "reset_password_start";

        /// <summary>
        /// Flag to include email verification for certain funds
        /// </summary>
        public bool ResetPasswordValidateWithEmail => FundConfiguration.Authentication?.UseEmailForRegisterAndResetPasswordValidation ?? false;

        public string EmailAddressErrorText
        {
            get => _emailAddressErrorText;
            set
            {
                if (string.Equals(_emailAddressErrorText, value, System.StringComparison.Ordinal))
                    return;

                _emailAddressErrorText = value;
                RaisePropertyChanged(() => EmailAddressErrorText);
            }
        }

        public string MembershipIdErrorText
        {
            get => _membershipIdErrorText;
            set
            {
                if (string.Equals(_membershipIdErrorText, value, System.StringComparison.Ordinal))
                    return;

                _membershipIdErrorText = value;
                RaisePropertyChanged(() => MembershipIdErrorText);
            }
        }

        public string LastNameErrorText
        {
            get => _lastNameErrorText;
            set
            {
                if (string.Equals(_lastNameErrorText, value, System.StringComparison.Ordinal))
                    return;

                _lastNameErrorText = value;
                RaisePropertyChanged(() => LastNameErrorText);
            }
        }

        public string DateOfBirthErrorText
        {
            get => _dateOfBirthErrorText;
            set
            {
                if (string.Equals(_dateOfBirthErrorText, value, System.StringComparison.Ordinal))
                    return;

                _dateOfBirthErrorText = value;
                RaisePropertyChanged(() => DateOfBirthErrorText);
            }
        }

        /// <summary>
        /// Picks which step list the progress indicator shows, based on whether the newer MFA reset
        /// flow is enabled.
        /// </summary>
        public override string[] Steps
        {
            get
            {
                if (!UsesNewMfaRegisterAndResetPasswordFlows)
                    return StepsHelper.ResetPassword;
                return StepsHelper.ResetPasswordWithMFAFlow;
            }
        }

        /// <summary>
        /// This screen is always the first entry of whichever step list is shown.
        /// </summary>
        public override int CurrentStep => 1;

        public override string Subtitle => Resources.MembershipDetails;

        public IMvxAsyncCommand RequestCommand => new MvxAsyncCommand(RequestReset);

        public override async Task Initialize()
        {
            await base.Initialize();

            // Load the fund contact details, so we can display them in the View
            var contactFundDetailsResponse = await DataCall(DataService.GetFundContactDetails, null,
                ContactFundDetailsFailedToLoad, false);
            _fundContactDetails = contactFundDetailsResponse;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Ensure the submit page is closed when we open this page
            var presentationHint = new CloseViewModelsPresentationHint();
            presentationHint.ViewModelTypes.Add(typeof(ResetPasswordSubmitViewModel));
            _navigationService.ChangePresentation(presentationHint);
        }

        private async Task RequestReset()
        {
            // Clears any earlier server error first, so an invalid form shows only field errors
            // and a retry does not keep a stale message.
            ErrorText = string.Empty;

            if (IsValid())
            {
                // This path sends the reset request straight away with no communication chosen.
                // The response then says which communication was used.
                if (FundConfiguration.Authentication?.Skip2FASelectionScreen ?? false)
                {
                    var resetPasswordRequest = new ResetPasswordRequest
                    {
                        Username = Model.Username,
                        DateOfBirth = Model.DateOfBirth,
                        LastName = Model.LastName,
                        DevicePlatform = Xamarin.Essentials.DeviceInfo.Platform.ToString()
                    };

                    await DataCall(ct => DataService.ResetPasswordRequest(resetPasswordRequest, ct),
                        OnResetPasswordSuccess, OnResetPasswordError);
                }
                else
                {
                    await DataCall(ct => DataService.ResetPasswordCommunications(Model, ct), OnGetCommunicationsSuccess,
                        OnGetCommunicationsError);
                }
            }
        }

        private async Task OnGetCommunicationsSuccess(System.Collections.Generic.IList<Communication> response)
        {
            // The flag is set before the list is checked, so it holds even when the member has no
            // communications.
            UserSettings.IsFundDetermined = true;
            if (response != null && response.Any())
            {
                resetPasswordData = new ResetPasswordData
                {
                    Username = Model.Username,
                    LastName = Model.LastName,
                    DateOfBirth = Model.DateOfBirth,
                    Communications = response
                };
                // Under the new MFA flow the first returned communication is used and a code is
                // sent at once, skipping the selection screen.
                if (FundConfiguration.Authentication?.UsesNewMfaRegisterAndResetPasswordFlows ?? false)
                {
                    resetPasswordData.SelectedCommunication = response.FirstOrDefault();
                    await SendMFACode(resetPasswordData);
                }
                else
                {
                    await _navigationService.Navigate<ResetPasswordSelectCommunicationViewModel,
                        ResetPasswordData>(resetPasswordData);
                }
            }
            else
            {
                // A null or empty list means there is nowhere to send a code.
                await _navigationService.Navigate<ResetPasswordNoCommunicationViewModel>();
            }
        }

        /// <summary>
        /// Builds the reset request from the stored data rather than from Model. It shares
        /// OnResetPasswordError with the direct reset path.
        /// </summary>
        private async Task SendMFACode(ResetPasswordData _resetPasswordData)
        {
            var request = new ResetPasswordRequest
            {
                Communication = _resetPasswordData.SelectedCommunication,
                Username = _resetPasswordData.Username,
                LastName = _resetPasswordData.LastName,
                DateOfBirth = _resetPasswordData.DateOfBirth,
                DevicePlatform = Xamarin.Essentials.DeviceInfo.Platform.ToString()
            };

            await DataCall(ct => DataService.ResetPasswordRequest(request, ct), OnSendCodeSuccess, OnResetPasswordError);
        }


        private async Task OnSendCodeSuccess()
        {
            await _navigationService.Navigate<ResetPasswordCodeEntryViewModel, ResetPasswordData>(resetPasswordData);
        }

        private async Task OnGetCommunicationsError(System.Exception e)
        {
            // Mapping rules: status 429 sets AlertText. Any other status below 500 that has
            // content shows the server's message. Everything else shows DetailsNotVerified.
            // Example: a 400 whose body yields a blank message shows UnknownErrorMessage.
            if (e is ApiException apiException)
            {
                if (apiException.StatusCode == (HttpStatusCode) 429)
                {
                    AlertText = Resources.YouHaveMadeTooManyRequest;
                }
                else if (apiException.HasContent && apiException.StatusCode < HttpStatusCode.InternalServerError)
                {
                    var errorBody = GetApiErrorMessage(apiException);
                    ErrorText = string.IsNullOrWhiteSpace(errorBody) ? Resources.UnknownErrorMessage : errorBody;
                }
                else
                {
                    ErrorText = Resources.DetailsNotVerified;
                }
            }
            else
            {
                ErrorText = Resources.DetailsNotVerified;
            }

            await Task.CompletedTask;
        }

        private async Task OnResetPasswordSuccess(ResetPasswordResponse response)
        {
            // When the fund requires a mobile number but the server chose email, the member is
            // routed to the register no-communication screen. The member is not sent to code entry
            // in that case.
            if (FundConfiguration.Authentication != null && 
                FundConfiguration.Authentication.IsMobileNumberRequired &&
                 (response.Communication?.Method == CommunicationMethod.Email))
            {
                await _navigationService.Navigate<RegisterNoCommunicationViewModel>();
            }
            else 
            {
                // Communications is not set here; only the communication the server picked is
                // passed on.
                var navResetPasswordData = new ResetPasswordData()
                {
                    Username = Model.Username,
                    LastName = Model.LastName,
                    DateOfBirth = Model.DateOfBirth,
                    SelectedCommunication = response.Communication
                };
                await _navigationService.Navigate<ResetPasswordCodeEntryViewModel, ResetPasswordData>(
                     navResetPasswordData
                );
            }
        }

        private async Task OnResetPasswordError(System.Exception e)
        {
            // Same message extraction as OnGetCommunicationsError, but without the 429 case.
            // Failures that are not an ApiException, have no content or have a status of 500 or
            // above fall back to UnknownErrorMessage.
            if (e is ApiException apiException && apiException.HasContent && apiException.StatusCode < HttpStatusCode.InternalServerError)
            {
                var errorBody = GetApiErrorMessage(apiException);
                ErrorText = string.IsNullOrWhiteSpace(errorBody) ? Resources.UnknownErrorMessage : errorBody;
            }
            else
            {
                ErrorText = Resources.UnknownErrorMessage;
            }

            await Task.CompletedTask;
        }

        private bool IsValid()
        {
            // In email mode only the email is checked. The other field error texts are left as
            // they were.
            if (ResetPasswordValidateWithEmail)
            {
                return ValidateEmailInput();
            }

            // All three validators run before their results are combined, rather than stopping at
            // the first failure. This way every field's error text is refreshed in one pass.
            var validMembershipId = ValidateMembershipIdInput();
            var validLastName = ValidateLastNameInput();
            var validDateOfBirth = ValidateDateOfBirthInput();
            return validMembershipId && validLastName && validDateOfBirth;
        }

        private bool ValidateMembershipIdInput()
        {
            // The id must parse as an invariant-culture Int32. Example: "12345" passes. "A123"
            // fails, and so does "99999999999", because it overflows Int32.
            if (string.IsNullOrWhiteSpace(Model.Username) ||
                !int.TryParse(Model.Username, System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out var membershipId))
            {
                MembershipIdErrorText = Resources.YouMustEnterAValidMembershipId;
            }
            else
            {
                MembershipIdErrorText = string.Empty;
            }

            return string.IsNullOrWhiteSpace(MembershipIdErrorText);
        }

        private bool ValidateLastNameInput()
        {
            if (string.IsNullOrWhiteSpace(Model.LastName))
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
            if (!Model.DateOfBirth.HasValue)
            {
                DateOfBirthErrorText = Resources.YouMustEnterADateOfBirth;
            }
            else if (Model.DateOfBirth.Value.Date > System.DateTime.Today)
            {
                DateOfBirthErrorText = Resources.DateOfBirthMustNotBeInTheFutrue;
            }
            else
            {
                DateOfBirthErrorText = string.Empty;
            }

            return string.IsNullOrWhiteSpace(DateOfBirthErrorText);
        }

        private bool ValidateEmailInput()
        {
            // The result is read back from the error text, so an empty error string means valid.
            if(string.IsNullOrWhiteSpace(Model.Username) || !IsValidEmail(Model.Username))
            {
                EmailAddressErrorText = Resources.YouMustEnterAValidEmailAddress;
            }
            else
            {
                EmailAddressErrorText = string.Empty;
            }

            return string.IsNullOrWhiteSpace(EmailAddressErrorText);
        }

        bool IsValidEmail(string email)
        {
            var pattern = @"^([\w\.\-]+)@([\w\-]+)((\.[\w\-]+)*\.\w{2,})$";  
            return Regex.IsMatch(email, pattern, RegexOptions.None, System.TimeSpan.FromSeconds(2));  
        }

        private async Task ContactFundDetailsFailedToLoad(System.Exception e)
        {
            await Task.CompletedTask;
        }

        private async Task OpenEmail()
        {
            // Opens the device mail composer addressed to the fund. Nothing happens when no fund
            // email was loaded.
            if (!string.IsNullOrWhiteSpace(_fundContactDetails?.EmailAddress))
            {
                string subject;
                // Signed-in members get their membership id appended to the subject; anonymous
                // users get the plain subject.
                if (IsAuthenticated)
                {
                    var memberId = await UserSettings.GetMembershipId();
                    subject = $"General Enquiry - {Resources.MembershipId} {memberId}";
                }
                else
                {
                    subject = "General Enquiry";
                }

                var message = new EmailMessage
                {
                    To = new System.Collections.Generic.List<string> {_fundContactDetails.EmailAddress},
                    Subject = subject,
                    Body = "",
                    BodyFormat = EmailBodyFormat.PlainText
                };

                await Email.ComposeAsync(message);
            }
        }
    }
}
