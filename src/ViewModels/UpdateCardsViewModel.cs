/*
 * Shows a list of update cards that the data service supplies synchronously, and closes itself
 * when there is nothing to show. Tapping a card's link closes this screen first and then opens the
 * link in the browser or through the platform launcher. The close command and the link command
 * both end in the navigation service's Close for this view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Views;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    [AllowAnonymousAccess]
    public class UpdateCardsViewModel : BaseViewModel
    {
        public ObservableRangeCollection<OnboardingItem> Items { get; } = new ObservableRangeCollection<OnboardingItem>();

        readonly IMvxNavigationService _navigationService;
        readonly IAnalyticsService _analyticsService;

        public UpdateCardsViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }
        public override string ScreenName { get => "update_cards_screen"; }

        public override IMvxAsyncCommand CloseCommand => new MvxAsyncCommand(Close);
        public IMvxAsyncCommand<OnboardingItem> ViewLinkCommand => new MvxAsyncCommand<OnboardingItem>(ViewLink);

        #region Methods

        #region ViewModel Life Cycle

        public override async Task Initialize()
        {
            await base.Initialize();
            // Any exception while loading is swallowed and leaves Items empty, which ViewAppearing
            // then treats as nothing to show.
            try
            {
                var items = DataService.GetUpdateCardsItems();
                // The whole list is added as one range with a single Add notification.
                Items.AddRange(items, NotifyCollectionChangedAction.Add);
            }
            catch { }
        }
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // The close is started but not awaited here.
            if (Items == null || Items.Count == 0)
                _navigationService.Close(this);
        }

        #endregion ViewModel Life Cycle

        /// <summary>
        /// Cards whose ActionUrl is blank or not an absolute URI do nothing. Web schemes open in
        /// Browser on every platform; any other scheme uses Browser on Android and Launcher
        /// elsewhere.
        /// </summary>
        private async Task ViewLink(OnboardingItem onboardingItem)
        {
            if (!String.IsNullOrWhiteSpace(onboardingItem.ActionUrl))
            {
                if (Uri.TryCreate(onboardingItem.ActionUrl, UriKind.Absolute, out Uri uri))
                {
                    // The open step is chosen first and held as a delegate, so it can run after
                    // this screen has been closed.
                    Func<Task> action;
                    if (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
                    {
                        action = () => Browser.OpenAsync(uri);
                    }
                    else if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        action = () => Browser.OpenAsync(uri);
                    }
                    else
                    {
                        action = () => Launcher.OpenAsync(uri);
                    }
                    // Closing is awaited before the link opens.
                    await _navigationService.Close(this);
                    await action();
                }
            }
        }
        /// <summary>
        /// Backs CloseCommand and closes this view model through the navigation service.
        /// </summary>
        async Task Close()
        {
            await _navigationService.Close(this);
        }

        #endregion Methods


    }
}
