/*
 * Offers the signed-in user biometric login, then sends them on to the next screen. Prepare
 * unpacks the navigation tuple, picks a platform-specific biometric name and type, and builds the
 * title. EnableBiometricsCommand checks whether the sensor is available and prompts for
 * biometrics. On success it stores the refresh token securely and turns biometric login on in user
 * settings, while CancelCommand turns it off. Both paths end in Next, which loads the membership
 * and goes to the trusted device screen, member selection or the root screen, passing on any deep
 * link parameters kept since Prepare.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.ViewModels.SignIn;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    /// <summary>
    /// The parameter tuple carries the detected authentication type, optional deep link parameters
    /// and whether the user came from registration. Prepare must run before the commands, because
    /// they rely on the name and parameters it stores.
    /// </summary>
    public class BiometricsViewModel
        : BaseViewModel<(AuthenticationType authenticationType, ViewModelNavigationParameters viewModelNavigationParameters, bool
            isFromRegister)>
    {
        #region Fields

        private readonly IMvxNavigationService _navigationService;
        private readonly IFingerprint _fingerprintService;
        private readonly IDeepLinkHelper _deepLinkHelper;
        /// <summary>
        /// Display name of the biometric method, set in Prepare and reused in the title and in
        /// every settings alert; it is empty when the type has no matching name.
        /// </summary>
        private string _biometricsName;
        /// <summary>
        /// Deep link parameters from the caller, possibly null; Next forwards them to member
        /// selection or replays them after reaching the root.
        /// </summary>
        private ViewModelNavigationParameters _viewModelNavigationParameters;
        private string titleMessage;
        private BiometricType biometricType;
        private bool isFromRegister;

        #endregion

        #region Constructors

        public BiometricsViewModel(
            IBvmConstructor bvmConstructor,
            IFingerprint fingerprintService,
            IDeepLinkHelper deepLinkHelper)
            : base(bvmConstructor)
        {
            this._navigationService = bvmConstructor.NavigationService;
            this._fingerprintService = fingerprintService;
            this._deepLinkHelper = deepLinkHelper;
        }

        #endregion

        public override string ScreenName => "sign_in_biometrics";

        public string TitleMessage
        {
            get => this.titleMessage;
            private set
            {
                // Ordinal comparison skips the notification when the text is unchanged, so bound
                // views are not refreshed for nothing.
                if (string.Equals(this.titleMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.titleMessage = value;
                this.RaisePropertyChanged(() => this.TitleMessage);
            }
        }

        public BiometricType BiometricType
        {
            get => this.biometricType;
            private set
            {
                if (this.biometricType == value)
                {
                    return;
                }

                this.biometricType = value;
                this.RaisePropertyChanged(() => this.BiometricType);
            }
        }

        #region Commands

        /// <summary>
        /// The expression body builds a new analytics-wrapped command on every read, each tagged
        /// with its own event name.
        /// </summary>
        public IMvxAsyncCommand EnableBiometricsCommand =>
            new AnalyticsAsyncCommand(this.AnalyticsService, "biometrics_enabled", this.EnableBiometrics);

        public IMvxAsyncCommand CancelCommand =>
            new AnalyticsAsyncCommand(this.AnalyticsService, "biometrics_not_enabled", this.Cancel);

        #endregion
        
        private bool IsFromRegister
        {
            get => this.isFromRegister;
            set
            {
                if (this.isFromRegister == value)
                {
                    return;
                }

                this.isFromRegister = value;
                this.RaisePropertyChanged(() => this.IsFromRegister);
            }
        }
        
        public override void Prepare((AuthenticationType, ViewModelNavigationParameters, bool) parameter)
        {
            var authenticationType = parameter.Item1;
            this._viewModelNavigationParameters = parameter.Item2;
            this.IsFromRegister = parameter.Item3;

            // Only iOS tells Touch ID apart from Face ID; for any other type the name is empty and
            // BiometricType keeps its previous value.
            if (this.DeviceInfo.Platform == DevicePlatform.iOS)
            {
                switch (authenticationType)
                {
                    case AuthenticationType.Fingerprint:
                        this._biometricsName = Resources.TouchId;
                        this.BiometricType = BiometricType.Fingerprint;
                        break;
                    case AuthenticationType.Face:
                        this._biometricsName = Resources.FaceId;
                        this.BiometricType = BiometricType.FaceId;
                        break;
                    default:
                        this._biometricsName = string.Empty;
                        break;
                }
            }
            else
            {
                // Other platforms use one generic name, and only for fingerprint; the type is
                // always Fingerprint, even when the name ends up empty.
                this._biometricsName = authenticationType == AuthenticationType.Fingerprint
                    ? Resources.Biometrics
                    : string.Empty;
                this.BiometricType = BiometricType.Fingerprint;
            }

            // The format's {0} receives a line break plus the name, so with Face on iOS the Face
            // ID name sits on its own line; with an empty name only the line break is inserted.
            this.TitleMessage =
                string.Format(Resources.WouldYouLikeToUseBiometrics, Environment.NewLine + this._biometricsName);
        }

        private async Task EnableBiometrics()
        {
            // Passing false asks about biometrics alone, matching the request below, which
            // disallows alternative authentication.
            var availability = await this._fingerprintService.GetAvailabilityAsync(false);

            if (availability == FingerprintAvailability.Available)
            {
                var prompt = DeviceInfo.Platform == DevicePlatform.Android
                    ? Resources.BiometricsDialogTextForAndroid
                    : Resources.BiometricsDialogTextForIos;

                var config =
                    new AuthenticationRequestConfiguration("Secure login", prompt)
                    {
                        AllowAlternativeAuthentication = false
                    };
                var result = await this._fingerprintService.AuthenticateAsync(config);

                if (result.Authenticated)
                {
                    // Any exception from saving the token is logged and counted as a failed save,
                    // so biometric login is switched off rather than left enabled.
                    bool didSave;
                    try
                    {
                        didSave = await this.DataService.SaveRefreshTokenSecurely();
                    }
                    catch (Exception e)
                    {
                        CrashService.LogException(e);
                        didSave = false;
                    }

                    if (didSave)
                    {
                        this.UserSettings.HasBiometricLogin = true;

                        // Passing true lets Next open the trusted device screen when the fund does
                        // not save the remember-me token by default.
                        await this.Next(true);
                    }
                    else
                    {
                        // No navigation follows the alert, so the user stays on this screen and
                        // can try again.
                        this.UserSettings.HasBiometricLogin = false;

                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(
                            "Saving credentials failed.",
                            Resources.Biometrics);
                    }
                }
                else
                {
                    // A message supplied by the plugin is only logged; no alert is shown in that
                    // case.
                    if (!string.IsNullOrWhiteSpace(result.ErrorMessage))
                    {
                        CrashService.LogException(new Exception(result.ErrorMessage));
                    }
                    else
                    {
                        var error = "";
                        switch (result.Status)
                        {
                            case FingerprintAuthenticationResultStatus.Unknown:
                            case FingerprintAuthenticationResultStatus.UnknownError:
                                error = "An unknown error has occured attempting to prompt for biometrics";
                                break;
                            // Cancellation leaves error empty, so dismissing the prompt shows no
                            // alert.
                            case FingerprintAuthenticationResultStatus.Canceled:
                                break;
                            case FingerprintAuthenticationResultStatus.Denied:
                                error =
                                    "You device has denied biometrics use, please open settings and ensure it is enabled";
                                break;
                            case FingerprintAuthenticationResultStatus.Failed:
                                error = "An failure has occured attempting to prompt for biometrics";
                                break;
                            case FingerprintAuthenticationResultStatus.TooManyAttempts:
                                error =
                                    "You have attempted biometrics too many times. Please wait before trying again.";
                                break;
                        }

                        if (!string.IsNullOrWhiteSpace(error))
                        {
                            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(error);
                        }
                    }
                }
            }
            else if (availability == FingerprintAvailability.NoFingerprint)
            {
                // NoFingerprint, NoPermission and Denied all show the same settings alert, titled
                // and filled in with the biometric name.
                await this.UserDialogs.AlertAsync(
                    string.Format(Resources.OpenSettingsAndEnableItemToAllowSecureLogin, this._biometricsName),
                    this._biometricsName);
            }
            else if (availability == FingerprintAvailability.NoPermission)
            {
                await this.UserDialogs.AlertAsync(
                    string.Format(Resources.OpenSettingsAndEnableItemToAllowSecureLogin, this._biometricsName),
                    this._biometricsName);
            }
            else if (availability == FingerprintAvailability.Denied)
            {
                await this.UserDialogs.AlertAsync(
                    string.Format(Resources.OpenSettingsAndEnableItemToAllowSecureLogin, this._biometricsName),
                    this._biometricsName);
            }
            else
            {
                // Any other availability value is logged with its name, and the user sees no
                // message.
                this.CrashService.LogException(new Exception($"Biometrics enable failed - {availability}"));
            }
        }

        /// <summary>
        /// Declining switches biometric login off and continues with enableBio false, so the
        /// trusted device screen is skipped.
        /// </summary>
        private async Task Cancel()
        {
            this.UserSettings.HasBiometricLogin = false;

            await this.Next();
        }

        /// <summary>
        /// Checks run in order. The trusted device branch needs a mobile platform, the remember-me
        /// default off and enableBio true. Otherwise more than one person leads to member
        /// selection. Otherwise the single person, or none, is chosen here.
        /// </summary>
        private async Task Next(bool enableBio = false)
        {
            // Membership may be null; the branches below use null-conditional access, so a null
            // membership falls through to the last branch.
            var membership = await this.DataCall(this.DataService.GetMembership);

            if ((this.DeviceInfo.Platform == DevicePlatform.Android || this.DeviceInfo.Platform == DevicePlatform.iOS) &&
                !FundConfiguration.Authentication.MfaRememberMeTokenSavedByDefault && enableBio)
            {
                // On iOS or Android, when Remember Me isn't saved by default, the user sets it on the trusted device screen.
                await this._navigationService.Navigate<TrustedDeviceViewModel,
                    (ViewModelNavigationParameters, bool)>((this._viewModelNavigationParameters, true));
            }
            else if (membership?.People != null && membership.People.Count > 1) //Multiple People attached
            {
                // When deep link parameters exist, member selection receives them so it can replay
                // the link once a person is chosen.
                if (this._viewModelNavigationParameters != null)
                {
                    await this._navigationService.Navigate<MemberSelectionViewModel, ViewModelNavigationParameters>(
                        this._viewModelNavigationParameters);
                }
                else
                {
                    await this._navigationService.Navigate<MemberSelectionViewModel>();
                }
            }
            else
            {
                // With no membership or an empty People list, the person id falls back to 0.
                var personId = membership?.People?.FirstOrDefault()?.PersonId ?? 0;
                await this.UserSettings.SetPersonId(personId);

                // The device details update is started and its result discarded instead of
                // awaited, so navigation does not wait on it.
                _ = this.BackgroundDataCall(this.DataService.UpdateDeviceDetails);

                await this._navigationService.Navigate<RootViewModel>();

                // The deep link is replayed only after the root navigation has been awaited.
                if (this._viewModelNavigationParameters != null)
                {
                    //No major reason for this delay, but making it to make it clear it is not a issue of threads
                    await Task.Delay(100);
                    await this._deepLinkHelper.NavigationToDeeplink(this._viewModelNavigationParameters);
                }
            }
        }
    }
}
