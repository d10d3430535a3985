using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;
using System.Linq;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.ViewModels.SignIn
{
	/// <summary>
	/// Offered after sign-in; the tuple carries optional deep link data and whether to show the
	/// trust-this-device wording instead of the sign-in-faster wording.
	/// </summary>
	public class TrustedDeviceViewModel : BaseViewModel<(ViewModelNavigationParameters viewModelNavigationParameters, bool useTrustThisDeviceWording)>
	{
		private readonly IMvxNavigationService _navigationService;
		private readonly IDeepLinkHelper _deepLinkHelper;
		private readonly IFingerprint _fingerprintService;
		private readonly IAnalyticsService _analyticsService;
		private string _biometricsName;
		private ViewModelNavigationParameters _viewModelNavigationParameters;
		private bool _useTrustedWording;

		public TrustedDeviceViewModel(
			IBvmConstructor bvmConstructor,
			IFingerprint fingerprintService,
			IDeepLinkHelper deepLinkHelper) : base(bvmConstructor)
		{
			_navigationService = bvmConstructor.NavigationService;
			_deepLinkHelper = deepLinkHelper;
			_fingerprintService = fingerprintService;
			_analyticsService = bvmConstructor.AnalyticsService;
		}

		public override string ScreenName => "trusted_device";

		public IMvxAsyncCommand EnableCommand => new AnalyticsAsyncCommand(AnalyticsService, "trusted_device_enabled_tapped", Enable);

		public IMvxAsyncCommand NotNowCommand => new AnalyticsAsyncCommand(AnalyticsService, "trusted_device_not_now_tapped", NotNow);

		public IMvxAsyncCommand NotShowAgainCommand => new AnalyticsAsyncCommand(AnalyticsService, "trusted_device_not_show_again_tapped", NotShowAgain);

		public string PageTitle => UseTrustedWording ? Resources.TrustThisDevice : Resources.SignInFaster;

		public string PageBody => UseTrustedWording ? Resources.TrustThisDeviceDescription : Resources.SignInFasterDescription;

		private bool UseTrustedWording
		{
			get => _useTrustedWording;
			set
			{
				// Skipping equal values avoids raising change events for title and body when
				// Prepare passes the current wording again.
				if (_useTrustedWording == value) return;
				_useTrustedWording = value;

				RaisePropertyChanged(() => PageTitle);
				RaisePropertyChanged(() => PageBody);
				RaisePropertyChanged(() => UseTrustedWording);
			}
		}

		public override void Prepare((ViewModelNavigationParameters viewModelNavigationParameters, bool useTrustThisDeviceWording) parameter)
		{
			_viewModelNavigationParameters = parameter.viewModelNavigationParameters;
			UseTrustedWording = parameter.useTrustThisDeviceWording;
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();

			//this function is hacky but reduce navigation issue when login in from deeplink.
			//This ViewModel is a modal navigation inside the Login Page navigation which causes a lot of trouble when auto navigating to next screen
			//there are few solution.
			//1. nest main content inside MFACodeEntryViewModel, but the issue is that this ViewModel used by both MFA success and web login success. If nested we need to do if esle logic to build correct tree
			//2. create new Login navigation and write a proper navigation flow. This could be the way forward if we have more screen in the future, or we default to device base navigation
			var closePresentationHint = new CloseViewModelsPresentationHint {ViewModelTypes = {typeof(MFACodeEntryViewModel)}};
			// Removes the MFA code entry screen beneath this modal so later navigation to the root
			// or member selection does not land over the sign-in screens.
			_navigationService.ChangePresentation(closePresentationHint);
		}

		private async Task Enable()
		{
			// Each tap is logged twice: once by the command wrapper and once here.
			_analyticsService.LogEvent("trusted_device_enabled_tapped");
			//the member selection happen when entering enable to buy time for the navigation crash in iOS --> root view model just land over login view and member selection screen
			if (!FundConfiguration.Authentication.MfaRememberMeTokenSavedByDefault) // For soft MFA we keep this on by default, users must specify if they do not want an MFA token
			{
				UserSettings.HasUserTurnedOnRememberMfa = true;
			}

			// Next is reached only through a successful biometric save; on failure or when
			// biometrics are unavailable, this screen simply closes without navigating onward.
			await EnableBiometrics();
			await _navigationService.Close(this);
		}

		private async Task NotNow()
		{
			_analyticsService.LogEvent("trusted_device_not_now_tapped");
			await Next();
		}

		private async Task NotShowAgain()
		{
			_analyticsService.LogEvent("trusted_device_not_show_again_tapped");
			// Set before navigating so the prompt stays suppressed even if Next throws.
			UserSettings.DontShowSignInFasterAgain = true;
			await Next();
		}

		private async Task EnableBiometrics()
		{
			var availability = await _fingerprintService.GetAvailabilityAsync();

			if (availability == FingerprintAvailability.Available)
			{
				string text = DeviceInfo.Platform == DevicePlatform.Android
					? Resources.BiometricsDialogTextForAndroid
					: Resources.BiometricsDialogTextForIos;
				// Alternative authentication is disabled, so only a biometric match can succeed; a
				// device passcode cannot stand in.
				var conf = new AuthenticationRequestConfiguration("Secure login", text) { AllowAlternativeAuthentication = false };
				IFingerprint fingerprint = _fingerprintService;
				var authResult = await fingerprint.AuthenticateAsync(conf);
				if (authResult.Authenticated)
				{
					// Any exception while saving the token counts as a failure, so biometric login
					// is never left on without a stored token.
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
						await Next();
					}
					else
					{
						UserSettings.HasBiometricLogin = false;
						await UserDialogs.AlertAsync("Saving credentials failed.",
							Resources.Biometrics);
					}
				}
			}
			else if (availability == FingerprintAvailability.NoFingerprint)
			{
				// The format item is filled with an empty string and the alert has no title, since
				// this screen holds no biometric name.
				await UserDialogs.AlertAsync(string.Format(Resources.OpenSettingsAndEnableItemToAllowSecureLogin, string.Empty), string.Empty);
			}
		}

		private async Task Next()
		{
			var membership = await DataCall<Models.Membership>(DataService.GetMembership);

			// More than one person sends the member to member selection, carrying deep link data
			// when present; the root screen is not opened here.
			if (membership?.People is { Count: > 1 })
			{
				// if there is deeplink data navigate with deeplink data
				if (_viewModelNavigationParameters != null)
				{
					await _navigationService.Navigate<MemberSelectionViewModel, ViewModelNavigationParameters>(_viewModelNavigationParameters);
				}
				else
				{
					await _navigationService.Navigate<MemberSelectionViewModel>();
				}

				return;
			}
			else
			{
				// With no people, or a null list, person id 0 is stored.
				int personId = membership?.People?.FirstOrDefault()?.PersonId ?? 0; // we take primary person becuase we have only single profile
				await UserSettings.SetPersonId(personId);
			}

			// Device details are sent in the background so navigation does not wait on it.
			BackgroundDataCall(DataService.UpdateDeviceDetails);
			await _navigationService.Navigate<RootViewModel>();

			//deeplink navigation
			if (_viewModelNavigationParameters != null)
			{
				// wait until MainLayout get populated.
				await Task.Delay(100);
				await _deepLinkHelper.NavigationToDeeplink(_viewModelNavigationParameters);
			}
		}
	}
}
