/*
 * Drives the welcome screen shown before sign-in. It keeps any navigation parameters it was opened
 * with and forwards them unchanged to the sign-in or register screen, whichever the user picks. On
 * initialisation it starts background loads of fund settings and contact details, and copies the
 * fetched settings into the app-wide GlobalSettings, mostly only where a value is present. Each
 * command pairs an analytics event with a navigation. A flag per command ignores further taps
 * while that command's navigation is still awaited.
 */
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    [AllowAnonymousAccess]
    public class StartViewModel : BaseViewModel<ViewModelNavigationParameters>
    {
        readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Told that the app has initialised once Initialize has started the loads.
        /// </summary>
        IDeepLinkHelper _deepLinkHelper;

        public override string ScreenName { get => "welcome_screen"; }

        ViewModelNavigationParameters _navigationParameters;

        /// <summary>
        /// Holds whatever Prepare(parameter) received and stays null if that overload never runs.
        /// It is passed as-is to both navigations.
        /// </summary>
        public ViewModelNavigationParameters _viewModelNavigationParameters
        {
            get => _navigationParameters;
            set
            {
                if (Equals(_navigationParameters, value))
                    return;
                _navigationParameters = value;
                RaisePropertyChanged(() => _viewModelNavigationParameters);
            }
        }

        public StartViewModel(IBvmConstructor bvmConstructor, IDeepLinkHelper deepLinkHelper) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _deepLinkHelper = deepLinkHelper;
        }

        /// <summary>
        /// Each read builds a new command that pairs the analytics event name with the navigation
        /// method.
        /// </summary>
        public IMvxAsyncCommand SignInCommand => new AnalyticsAsyncCommand(AnalyticsService, "sign_in_pressed", SignIn);
        public IMvxAsyncCommand RegisterCommand => new AnalyticsAsyncCommand(AnalyticsService, "register_pressed", Register);

        public override void Prepare()
        {
            base.Prepare();
        }

        /// <summary>
        /// Does not call the base overload; it only stores the parameter for the later navigation.
        /// </summary>
        public override void Prepare(ViewModelNavigationParameters parameter)
        {
            _viewModelNavigationParameters = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Neither call is awaited. The second call passes no callback, so its result is not
            // handled in this class.
            BackgroundDataCall(DataService.GetFundSettings, FundSettingsRetrieved);
            BackgroundDataCall(DataService.GetFundContactDetails);

            // Runs after the loads are started, without waiting for them to complete.
            _deepLinkHelper.SetAppHasInitilised();
        }

        /// <summary>
        /// A null settings object changes nothing. Objects and most URLs are copied only when
        /// non-null, the web chat and provider search URLs only when not blank, and numbers only
        /// when positive, so a missing value keeps the previous global. For example,
        /// NumOfBusinessDaysToProcess of 0 keeps the existing global.
        /// </summary>
        private void FundSettingsRetrieved(FundSettings fundSettings)
        {
            if (fundSettings != null)
            {
                if (fundSettings.NewsUrl != null)
                {
                    GlobalSettings.NewsUrl = fundSettings.NewsUrl;
                }
                if (fundSettings.NewsUrlWeb != null)
                {
                    GlobalSettings.NewsUrlWeb = fundSettings.NewsUrlWeb;
                }
                if (!String.IsNullOrWhiteSpace(fundSettings.WebChatUrl))
                {
                    GlobalSettings.WebChatUrl = fundSettings.WebChatUrl;
                }
                if (!String.IsNullOrWhiteSpace(fundSettings.ProviderSearchUrl))
                {
                    GlobalSettings.ProviderSearchUrl = fundSettings.ProviderSearchUrl;
                }
                if (fundSettings.PrivacyPolicyUrl != null)
                {
                    GlobalSettings.PrivacyPolicyUrl = fundSettings.PrivacyPolicyUrl;
                }
                if (fundSettings.NumOfBusinessDaysToProcess > 0)
                {
                    GlobalSettings.NumOfBusinessDaysToProcess = fundSettings.NumOfBusinessDaysToProcess;
                }
                // Both "no value" and a non-positive value keep the current minimum length.
                if (fundSettings.PasswordMinLength.HasValue)
                {
                    if (fundSettings.PasswordMinLength.Value > 0)
                    {
                        GlobalSettings.PasswordMinLength = fundSettings.PasswordMinLength.Value;
                    }
                }
                if (fundSettings.PaymentSettings != null)
                {
                    GlobalSettings.PaymentSettings = fundSettings.PaymentSettings;
                }
                if (fundSettings.DependantManagementSettings != null)
                {
                    GlobalSettings.DependantManagementSettings = fundSettings.DependantManagementSettings;
                }
                if (fundSettings.RebateSettings != null)
                {
                    GlobalSettings.RebateSettings = fundSettings.RebateSettings;
                }
                if (fundSettings.NumOfDaysToShowSubmittedClaims > 0)
                {
                    GlobalSettings.NumOfDaysToShowSubmittedClaims = fundSettings.NumOfDaysToShowSubmittedClaims;
                }
                // Unlike the other settings, these two are assigned without a check, so a null
                // from the fetch replaces any earlier value.
                GlobalSettings.DirectDebitAgreementUrl = fundSettings.DirectDebitAgreementUrl;
                GlobalSettings.HelpUrl = fundSettings.HelpUrl;
                if (fundSettings.AppleAppStoreUrl != null)
                {
                    GlobalSettings.AppleAppStoreUrl = fundSettings.AppleAppStoreUrl;
                }
                if (fundSettings.GooglePlayStoreUrl != null)
                {
                    GlobalSettings.GooglePlayStoreUrl = fundSettings.GooglePlayStoreUrl;
                }
                if (fundSettings.MemberPerksUrl != null)
                {
                    GlobalSettings.MemberPerksUrl = fundSettings.MemberPerksUrl;
                }
                if (fundSettings.CoverCallbackUrl != null)
                {
                    GlobalSettings.CoverCallbackUrl = fundSettings.CoverCallbackUrl;
                }
            }
        }

        /// <summary>
        /// Guards SignIn against a second tap while the first navigation is still being awaited.
        /// </summary>
        bool _signInExecuting = false;

        private async Task SignIn()
        {
            if (_signInExecuting)
                return;
            _signInExecuting = true;
            await _navigationService.Navigate<SignInViewModel, ViewModelNavigationParameters>(_viewModelNavigationParameters);
            // Cleared only after the navigation task completes.
            _signInExecuting = false;
        }

        /// <summary>
        /// Same guard for Register, kept separate so one command does not block the other.
        /// </summary>
        bool _registerExecuting = false;

        private async Task Register()
        {
            if (_registerExecuting)
                return;
            _registerExecuting = true;
            await _navigationService.Navigate<RegisterViewModel, ViewModelNavigationParameters>(_viewModelNavigationParameters);
            _registerExecuting = false;
        }

    }
}
