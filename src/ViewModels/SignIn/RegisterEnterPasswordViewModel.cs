/*
 * Final registration step: it collects and validates a new password, submits the registration,
 * then signs the user in and routes them onward. Prepare stores the username and token in the
 * shared RegisterSubmission Model and keeps a copy of any deep-link target; Initialize records
 * which biometric type the device offers. RegisterCommand validates the password, submits it, and
 * on success signs in with the same password. SignInSuccess then picks biometrics setup, member
 * selection, or the root screen plus the deep link, using the state set in Prepare and Initialize.
 * A bad-request failure is treated as an account that already exists.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Plugin.Fingerprint.Abstractions;
using Refit;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.SignIn
{
    [AllowAnonymousAccess]
    public class RegisterEnterPasswordViewModel : BaseViewModel<(string username, string token, ViewModelNavigationParameters viewModelNavigationParameters)>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IFingerprint _fingerprintService;
        private readonly IDeepLinkHelper _deepLinkHelper;

        /// <summary>
        /// Copied in Prepare. It stays null when no target type was passed, which sends
        /// SignInSuccess down the plain navigation paths.
        /// </summary>
        private ViewModelNavigationParameters _viewModelNavigationParameters;
        /// <summary>
        /// Set once in Initialize; None means no biometrics step after sign-in.
        /// </summary>
        private AuthenticationType _authenticationType;

        public RegisterSubmission Model { get; } = new RegisterSubmission();

        public RegisterEnterPasswordViewModel(
            IFingerprint fingerprintService,
            IDeepLinkHelper deepLinkHelper,
            IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
            _fingerprintService = fingerprintService;
            _deepLinkHelper = deepLinkHelper;
        }

        public bool TermsAndConditionsVisible => true;

        public override void Prepare((string username, string token, ViewModelNavigationParameters viewModelNavigationParameters) parameter)
        {
            Model.Username = parameter.Item1;
            Model.Token = parameter.Item2;
            
            if (parameter.viewModelNavigationParameters?.ViewModelType != null)
            {
                // A new ViewModelNavigationParameters is built holding the same type and a copy of
                // each entry, so later changes to the caller's object do not reach this screen.
                _viewModelNavigationParameters = new ViewModelNavigationParameters
                {
                    ViewModelType = parameter.viewModelNavigationParameters.ViewModelType
                };

                if (parameter.viewModelNavigationParameters.Parameters != null)
                {
                    foreach (var p in parameter.viewModelNavigationParameters.Parameters)
                        _viewModelNavigationParameters.Parameters.Add(p.Key, p.Value);
                }
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            try
            {
                // The biometric type is requested only when the device reports biometrics as
                // available. Any other availability result, or any exception from the fingerprint
                // plugin, falls back to None, so a failure here does not stop the screen from
                // initialising.
                var availability = await _fingerprintService.GetAvailabilityAsync();
                if (availability == FingerprintAvailability.Available)
                    _authenticationType = await _fingerprintService.GetAuthenticationTypeAsync();
                else
                    _authenticationType = AuthenticationType.None;
            }
            catch (Exception exception)
            {
                CrashService.LogException(exception);
                _authenticationType = AuthenticationType.None;
            }
        }

        public override string Subtitle => Resources.CreatePassword;

        public override string Title => Resources.Register;

        public override string NextButtonText => Resources.Register;

        /// <summary>
        /// This screen reports step 3 of the MFA flow's step list and step 4 of the older register
        /// list.
        /// </summary>
        public override string[] Steps => UsesNewMfaRegisterAndResetPasswordFlows ? StepsHelper.RegisterWithMFAFlow : StepsHelper.Register;

        public override int CurrentStep => UsesNewMfaRegisterAndResetPasswordFlows ? 3 : 4;

        public override string ScreenName => "register_enter_password";

        private string _password;
        public string Password
        {
            get => _password;
            set
            {
                // Ordinal comparison means only a real change clears the error and raises a
                // notification; assigning the same text again does nothing.
                if (string.Equals(_password, value, StringComparison.Ordinal))
                    return;

                _password = value;
                // Clears any validation error as soon as the user edits, before the property
                // change is raised.
                OnPasswordChanged();
                RaisePropertyChanged(() => Password);
            }
        }

        public string PasswordInfoText => string.Format(Resources.PasswordRequirementsDescription, GlobalSettings.PasswordMinLength);

        public string PasswordRequirements => string.Format(Resources.PasswordRequirements, GlobalSettings.PasswordMinLength);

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

        public IMvxAsyncCommand RegisterCommand => new MvxAsyncCommand(Register);

        private bool ValidatePasswordInput()
        {
            // The rules are a length rule built from GlobalSettings.PasswordMinLength, at least
            // one upper-case letter, one lower-case letter and one digit. Null or whitespace fails
            // before the validator runs.
            var passwordValidator = new PasswordHelper()
                .MustHaveLength(GlobalSettings.PasswordMinLength)
                .MustHaveAtAtLeastOneUpperCase()
                .MustHaveAtAtLeastOneLowerCase()
                .MustHaveAtAtLeastOneNumberic();
            
            if (string.IsNullOrWhiteSpace(Password) || !passwordValidator.Validate(Password))
                PasswordHasError = true;
            else
                PasswordHasError = false;

            return !PasswordHasError;
        }

        private async Task Register()
        {
            if (ValidatePasswordInput())
            {
                // Fake-submit mode replaces the server call with a 500 ms delay but still runs the
                // same success and failure handlers, so the sign-in path that follows still
                // executes. Model.NewPassword is not set in this branch.
                if (UITestHelper.IsFakeSubmit)
                {
                    await DataCall(
                        async ct =>
                        {
                            await Task.Delay(500, ct);
                        },
                        RegisterSuccess,
                        RegisterFailed, 
                        true);
                }
                else
                {
                    Model.NewPassword = Password;
                    
                    await DataCall(
                        ct => DataService.RegisterSubmit(Model, ct),
                        RegisterSuccess,
                        RegisterFailed, 
                        true);
                }
            }
        }

        /// <summary>
        /// Marks registration as done and logs the analytics event before signing in, so both stay
        /// recorded even if the following sign-in fails.
        /// </summary>
        private async Task RegisterSuccess()
        {
            UserSettings.HasRegistered = true;
            
            _analyticsService.LogEvent("registered_in_app");
            
            // Signs in with the Password property rather than Model.NewPassword, which is set only
            // in the real-submit branch.
            await DataCall(ct => DataService.SignIn(Model.Username, Password, ct), SignInSuccess, SignInFailed);
        }

        private async Task RegisterFailed(Exception e)
        {
            // Outcomes by response: 400 Bad Request is treated as an existing account, 409
            // Conflict shows nothing, and any other API status or any non-API exception sets the
            // generic registration error text.
            if (e is ApiException exception)
            {
                if (exception.StatusCode == HttpStatusCode.BadRequest)
                {
                    // A numeric username is stored as the membership ID; a non-numeric one is
                    // skipped without error.
                    if (int.TryParse(Model.Username, NumberStyles.Integer, CultureInfo.InvariantCulture, out int membershipId))
                        await UserSettings.SetMembershipId(membershipId);
                    
                    var confirmed = await UserDialogs.ConfirmAsync(new ConfirmConfig
                    {
                        OkText = Resources.SignIn,
                        Title = Resources.ExistingAccount,
                        CancelText = Resources.Cancel,
                        Message = Resources.AnExistingAccountAlreadyExistsForTheMembershipId
                    });
                
                    // Navigates to the root first and then opens sign-in, so sign-in is reached
                    // through the root screen. On cancel the user stays here.
                    if (confirmed)
                    {
                        await _navigationService.Navigate<RootViewModel>();
                        await _navigationService.Navigate<SignInViewModel>();
                    }
                }
                else if (exception.StatusCode != HttpStatusCode.Conflict)
                {
                    ErrorText = Resources.RegistrationFailedPleaseCheckYourDetails;
                }
            }
            else 
            {
                ErrorText = Resources.RegistrationFailedPleaseCheckYourDetails;
            }
        }

        /// <summary>
        /// After sign-in, this goes to biometrics setup when a biometric type was found. Otherwise
        /// it goes to member selection when the membership lists more than one person, and
        /// otherwise to the root screen. For example, a membership with two people and a deep-link
        /// target goes to MemberSelectionViewModel carrying that target.
        /// </summary>
        private async Task SignInSuccess()
        {
            Authentication.IsAuthenticated = true;
           
            if (_authenticationType != AuthenticationType.None)
            {
                // The deep-link parameters, possibly null, are passed on together with true for
                // showRootViewModelBehind.
                await _navigationService.Navigate<BiometricsViewModel, (AuthenticationType authenticationType, ViewModelNavigationParameters viewModelNavigationParameters, bool showRootViewModelBehind)>((_authenticationType, _viewModelNavigationParameters, true));
            }
            else
            {
                var membership = await DataCall<Models.Membership>(DataService.GetMembership);
                if (membership?.People != null && membership.People.Count > 1)
                {
                    if (_viewModelNavigationParameters != null)
                        await _navigationService.Navigate<MemberSelectionViewModel, ViewModelNavigationParameters>(_viewModelNavigationParameters);
                    else
                        await _navigationService.Navigate<MemberSelectionViewModel>();
                }
                else
                {
                    // With one person, that person's ID is stored; with a null membership or no
                    // people, the stored ID is 0.
                    var personId = membership?.People?.FirstOrDefault()?.PersonId ?? 0;
                    await UserSettings.SetPersonId(personId);
                    
                    // Device details are sent in the background without awaiting, so navigation
                    // does not wait for that call.
                    BackgroundDataCall(DataService.UpdateDeviceDetails, CancellationToken.None);

                    await _navigationService.Navigate<RootViewModel>();

                    if (_viewModelNavigationParameters != null)
                    {
                        await Task.Delay(100);
                        await _deepLinkHelper.NavigationToDeeplink(_viewModelNavigationParameters);
                    }
                }
            }
        }
        
        /// <summary>
        /// Any sign-in failure after a successful registration goes to RegisterSuccessViewModel;
        /// the exception itself is not used or shown.
        /// </summary>
        private async Task SignInFailed(Exception exception)
        {
            await _navigationService.Navigate<RegisterSuccessViewModel>();
        }

        private void OnPasswordChanged()
        {
            if (PasswordHasError)
                PasswordHasError = false;
        }
    }
}
