/*
 * Chooses the first screen at launch. Before any navigation, NavigateToFirstViewModel ends the
 * process if the security service reports an emulator, debug mode, root access or a non-store
 * install. Otherwise, user settings pick the onboarding, start or root screen.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Services;
using Fusion.MobileHealthFund.Core.ViewModels;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core
{
    public class AppStart : MvxAppStart
    {
        IUserSettings _userSettings;
        ISecurityService _securityService;

        public AppStart(IMvxApplication application, IMvxNavigationService navigationService, IUserSettings userSettings, ISecurityService securityService)
            : base(application, navigationService)
        {
            _userSettings = userSettings;
            _securityService = securityService;
        }

        protected override async Task NavigateToFirstViewModel(object hint = null)
        {
            // Kill runs before any Navigate call, so these checks act ahead of the first screen.
            if (_securityService.IsRunningOnEmulator() || _securityService.InDebugMode() || _securityService.IsRooted())
            {
                Process.GetCurrentProcess().Kill();
            }

            if (!_securityService.InstalledFromStore())
            {
                Process.GetCurrentProcess().Kill();
            }

            // Intro cards take priority: a user who has not seen them gets onboarding, whether
            // registered or not.
            if (_userSettings.HasSeenIntroCards)
            {
                if (_userSettings.HasRegistered)
                {
                    await NavigationService.Navigate<RootViewModel>();
                }
                else
                {
                    await NavigationService.Navigate<StartViewModel>();
                }
            }
            else
            {
                await NavigationService.Navigate<OnboardingViewModel>();
            }
        }
    }
}
