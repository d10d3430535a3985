/*
 * Drives a settings screen that turns biometric sign-in and a trust-this-device option on and off.
 * The constructor seeds the toggles from UserSettings and only then subscribes to its own
 * PropertyChanged, so later toggles are handled in BiometricViewModel_PropertyChanged. Turning
 * biometrics on runs EnableBiometrics, which checks availability, prompts for authentication and
 * saves the refresh token. Any failure resets IsEnabled, which re-enters the handler. Initialize
 * picks the title, texts and BiometricType from the platform and the sensor type.
 */
using Acr.UserDialogs;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Navigation;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.Settings
{
	public class BiometricViewModel : BaseViewModel
	{
		private readonly IMvxNavigationService _navigationService;
		private readonly IFingerprint _fingerprintService;
		private string _enableText;
		private string _message;
		private bool _isEnabled;
		private bool _isEnabledTrustThisDevice;
		private bool _isEnabledTrustThisDeviceShown;
		private BiometricType _biometricType;

		public string EnableText
		{
			get => _enableText;
			private set
			{
				if (_enableText == value)
					return;

				_enableText = value;
				RaisePropertyChanged(() => EnableText);
			}
		}

		public string Message
		{
			get => _message;
			private set
			{
				if (_message == value)
					return;

				_message = value;
				RaisePropertyChanged(() => Message);
			}
		}

		public bool IsEnabled
		{
			get => _isEnabled;
			set
			{
				if (_isEnabled == value)
					return;

				_isEnabled = value;
				RaisePropertyChanged(() => IsEnabled);
			}
		}

		public bool IsEnabledTrustThisDevice
		{
			get => _isEnabledTrustThisDevice;
			set
			{
				if (_isEnabledTrustThisDevice == value)
					return;

				_isEnabledTrustThisDevice = value;
				RaisePropertyChanged(() => IsEnabledTrustThisDevice);
			}
		}

		public bool IsEnabledTrustThisDeviceShown
		{
			get => _isEnabledTrustThisDeviceShown;
			set
			{
				if (_isEnabledTrustThisDeviceShown == value)
					return;

				_isEnabledTrustThisDeviceShown = value;
				RaisePropertyChanged(() => IsEnabledTrustThisDeviceShown);
			}
		}

		public BiometricType BiometricType
		{
			get => _biometricType;
			private set
			{
				if (_biometricType == value)
					return;

				_biometricType = value;
				RaisePropertyChanged(() => BiometricType);
			}
		}

		private string _title = string.Empty;

		public BiometricViewModel(
			IBvmConstructor bvmConstructor,
			IFingerprint fingerprintService) : base(bvmConstructor)
		{
			_navigationService = bvmConstructor.NavigationService;
			_fingerprintService = fingerprintService;

			IsEnabled = UserSettings.HasBiometricLogin;
			IsEnabledTrustThisDevice = UserSettings.HasUserTurnedOnRememberMfa;

			// Ensure there are not two rows with the same text - set to false when biometrics is on as is default 
			if (FundConfiguration.Authentication.MfaRememberMeTokenSavedByDefault)
			{
				IsEnabledTrustThisDeviceShown = false;
			}
			else
			{
				IsEnabledTrustThisDeviceShown = UserSettings.HasBiometricLogin; // turned off if biometrics off
			}

			// Attached after the initial values are set, so seeding the toggles does not trigger
			// enrolment or clear the stored settings.
			PropertyChanged += BiometricViewModel_PropertyChanged;
		}

		/// <summary>
		/// Because the handler is async void, the setter that raised the event returns before the
		/// awaited work finishes.
		/// </summary>
		private async void BiometricViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(IsEnabled))
			{
				if (IsEnabled)
				{
					// If enrolment fails, EnableBiometrics sets IsEnabled back to false and this
					// handler runs again. Its off branch finds HasBiometricLogin still false and
					// does nothing, and the check below keeps the trust row hidden.
					await EnableBiometrics();
					// Show the secondary option to trust this device as they haven't seen the full flow
					// so we would like to show them the other option as well
					if (!FundConfiguration.Authentication.MfaRememberMeTokenSavedByDefault && UserSettings.HasBiometricLogin)
					{
						// Shown only when enrolment saved the biometric login, which trust needs.
						IsEnabledTrustThisDeviceShown = true;	
					}
				}
				else
				{
					// Turning biometrics off clears both stored flags and hides the trust row.
					// Setting IsEnabledTrustThisDevice to false re-enters this handler, which
					// clears HasUserTurnedOnRememberMfa again.
					if (UserSettings.HasBiometricLogin)
					{
						UserSettings.HasBiometricLogin = false;
						IsEnabledTrustThisDeviceShown = false;
						UserSettings.HasUserTurnedOnRememberMfa = false;
						IsEnabledTrustThisDevice = false;
					}
				}
			}

			if (e.PropertyName == nameof(IsEnabledTrustThisDevice))
			{
				// Only allowed if biometrics is allowed (could also set control here as well)
				if (IsEnabledTrustThisDevice && UserSettings.HasBiometricLogin)
				{
					// The trust choice is stored first; then EnableBiometrics prompts again and
					// re-saves the refresh token. Turning the toggle on while HasBiometricLogin is
					// false leaves the stored setting unchanged.
					UserSettings.HasUserTurnedOnRememberMfa = IsEnabledTrustThisDevice;
					await EnableBiometrics();
				} 
				else if (!IsEnabledTrustThisDevice)
				{
					UserSettings.HasUserTurnedOnRememberMfa = false;
				}
			}
		}

		/// <summary>
		/// Empty until Initialize sets it from the sensor type. The same text is used as the alert
		/// title in EnableBiometrics.
		/// </summary>
		public override string Title => _title;

		public override string ScreenName => "biometric_overview";

		public override async Task Initialize()
		{
			try
			{
				var authType = await _fingerprintService.GetAuthenticationTypeAsync();
				if (DeviceInfo.Platform == DevicePlatform.iOS)
				{
					// Both iOS cases return straight away, so base.Initialize runs only for other
					// iOS sensor types and for non-iOS platforms. It also does not run after an
					// exception.
					switch (authType)
					{
						case AuthenticationType.Fingerprint:
							_title = Resources.TouchId;
							EnableText = "Enable Touch ID";
							Message = Resources.TouchIdEnableMessage;
							BiometricType = BiometricType.Fingerprint;
							return;

						case AuthenticationType.Face:
							_title = Resources.FaceId;
							EnableText = "Enable Face ID";
							Message = Resources.FaceIdEnableMessage;
							BiometricType = BiometricType.FaceId;
							return;
					}
				}
				else
				{
					// Outside iOS the title stays empty unless the sensor is a fingerprint reader,
					// while the texts and BiometricType are fixed.
					_title = authType == AuthenticationType.Fingerprint ? Resources.Biometrics : string.Empty;
					EnableText = "Enable biometrics";
					Message = Resources.BiometricsEnableMessage;
					BiometricType = BiometricType.Fingerprint;
				}
			}
			catch
			{
				return;
			}

			await base.Initialize();
		}

		private async Task EnableBiometrics()
		{
			var availability = await _fingerprintService.GetAvailabilityAsync();

			if (availability == FingerprintAvailability.Available)
			{
				string text = DeviceInfo.Platform == DevicePlatform.Android
					? Resources.BiometricsDialogTextForAndroid
					: Resources.BiometricsDialogTextForIos;
				// With AllowAlternativeAuthentication set to false, the prompt accepts biometrics
				// only, with no fallback to the device passcode.
				var conf = new AuthenticationRequestConfiguration("Secure login", text) { AllowAlternativeAuthentication = false };
				IFingerprint fingerprint = _fingerprintService;
				var authResult = await fingerprint.AuthenticateAsync(conf);
				if (authResult.Authenticated)
				{
					var saveTokenSuccess = true;
					try
					{
						saveTokenSuccess = await DataService.SaveRefreshTokenSecurely();
					}
					catch
					{
						saveTokenSuccess = false;
					}

					if (saveTokenSuccess)
					{
						UserSettings.HasBiometricLogin = true;

						// If this is a soft MFA we can then close it, otherwise
						// we need to show the decoupled MFA option
						if (FundConfiguration.Authentication.MfaRememberMeTokenSavedByDefault)
						{
							// When the token is saved by default the trust row is never shown, so
							// the screen closes here.
							await _navigationService.Close(this);
						}
					}
					else
					{
						// When this is reached from the trust toggle with biometrics already on,
						// IsEnabled goes from true to false. The handler's off branch then clears
						// HasBiometricLogin and both trust settings.
						IsEnabled = false;
						await UserDialogs.AlertAsync("Saving credentials failed", _title);
					}
				}
				else
				{
					IsEnabled = false;
					// Failed and Canceled are dismissed silently. Other statuses show the plugin's
					// error message, or the status name when that message is blank.
					if (authResult.Status != FingerprintAuthenticationResultStatus.Failed
						&& authResult.Status != FingerprintAuthenticationResultStatus.Canceled)
					{
						var message = string.IsNullOrWhiteSpace(authResult.ErrorMessage)
							? authResult.Status.ToString()
							: authResult.ErrorMessage;

						await UserDialogs.AlertAsync(message, _title);
					}
				}
			}
			else if (availability == FingerprintAvailability.NoFingerprint)
			{
				IsEnabled = false;
				// NoFingerprint turns the toggle off and asks the user to enrol, naming the sensor
				// through _title. Any other availability only turns it off.
				await UserDialogs.AlertAsync(string.Format(Resources.OpenSettingsAndEnableItemToAllowSecureLogin, _title), _title);
			}
			else
			{
				IsEnabled = false;
			}
		}
	}
}
