/*
 * Shows the intro cards supplied by the data service and leaves them either by closing or by
 * following a card's link. Closing marks the intro as seen. Registered users then go to the root
 * screen, which receives any pending link-opening action; others go to the start screen, and the
 * action runs after that navigation. When no cards load, the screen closes itself as soon as it
 * appears.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    [AllowAnonymousAccess]
    public class OnboardingViewModel : BaseViewModel
    {
        readonly IMvxNavigationService _navigationService;
        private readonly Services.IAnalyticsService _analyticsService;

        public OnboardingViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string ScreenName => "intro_screen";

        public ObservableRangeCollection<OnboardingItem> Items { get; } = new ObservableRangeCollection<OnboardingItem>();

        
        /// <summary>
        /// Closes with no follow-up action, so only the intro-seen flag and the navigation take
        /// place.
        /// </summary>
        public override IMvxAsyncCommand CloseCommand => new MvxAsyncCommand(() => Close());
        public IMvxAsyncCommand<OnboardingItem> ViewLinkCommand => new MvxAsyncCommand<OnboardingItem>(ViewLink);

        public override async Task Initialize()
        {
            await base.Initialize();
            try
            {
                // Any failure is swallowed and leaves Items empty, which makes ViewAppearing close
                // the screen.
                IList<OnboardingItem> onboardingItems = DataService.GetOnboardingItems();
                Items.AddRange(onboardingItems, NotifyCollectionChangedAction.Add);
            }
            catch { };
        }
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            if (Items == null || Items.Count == 0)
            {
                Close();
            }
        }

        private async Task ViewLink(OnboardingItem onboardingItem)
        {
            // Links that are blank or not absolute URIs do nothing and keep the intro open.
            if (!string.IsNullOrWhiteSpace(onboardingItem.ActionUrl))
            {
                var url = onboardingItem.ActionUrl;
                if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
                {
                    Func<Task> openFunc = null;

                    if (uri.Scheme.ToLower() == "https" || uri.Scheme.ToLower() == "http")
                    {
                        openFunc = () => Browser.OpenAsync(uri);
                    }
                    else
                    {
                        // Non-web schemes go through the browser on Android and through the system
                        // launcher on other platforms.
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            openFunc = () => Browser.OpenAsync(uri);
                        }
                        else
                        {
                            openFunc = () => Launcher.OpenAsync(uri);
                        }
                    }

                    // The link is not opened here; it is passed to Close so that it runs only
                    // after navigation away from the intro.
                    await Close(openFunc);
                }
            }
        }

        private async Task Close(Func<Task> func = null)
        {
            UserSettings.HasSeenIntroCards = true;

            if (UserSettings.HasRegistered)
            {
                // The root screen receives the action as its navigation parameter and runs it on
                // its first appearance.
                await _navigationService.Navigate<RootViewModel, Func<Task>>(func);
            }
            else
            {
                await _navigationService.Navigate<StartViewModel>();
                if(func != null)
                    await func();
            }
        }
    }
}
