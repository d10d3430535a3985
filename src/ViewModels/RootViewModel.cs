/*
 * Decides what the main screen shows on its first appearance and routes requests for detail
 * screens through an authentication check. An action set in Prepare runs after the menu and
 * dashboard are started. Without one, registered users with a stored terms date may first see
 * updated terms and conditions, fetched with a short timeout. Detail views that need sign-in are
 * redirected to the sign-in screen, which receives the requested type.
 */
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    public class RootViewModel
        : BaseViewModel<Func<Task>>
    {
        readonly IMvxNavigationService _navigationService;
        private readonly IDeepLinkHelper _deepLinkHelper;

        private bool _showTermsAndConditions = false;
        /// <summary>
        /// Action passed in through Prepare and run once on the first appearance; null when none
        /// was passed.
        /// </summary>
        private Func<Task> _startFunction;

        [AllowAnonymousAccess]
        public RootViewModel(IBvmConstructor bvmConstructor,IDeepLinkHelper deepLinkHelper) 
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _deepLinkHelper = deepLinkHelper;
        }

        public override string ScreenName => "dashboard";

        public IMvxAsyncCommand<Type> ShowDetailViewCommand => new MvxAsyncCommand<Type>(ShowDetailsView);
        public IMvxAsyncCommand ShowMenuViewModelCommand => new MvxAsyncCommand(async () => await _navigationService.Navigate<MenuViewModel>());
        public IMvxAsyncCommand<TextContent> ShowTermsAndConditionsCommand => new MvxAsyncCommand<TextContent>(ShowTermsAndConditions);

        /// <summary>
        /// Guards ViewAppeared so the start-up work runs only on the first appearance, not when the
        /// view reappears.
        /// </summary>
        private bool _firstTime = true;
        public override void Prepare(Func<Task> parameter)
        {
            _startFunction = parameter;
        }

        public override async void ViewAppeared()
        {
            base.ViewAppeared();
            if(_firstTime)
            {
                _firstTime = false;
                if (_startFunction != null)
                {
                    // The menu and dashboard navigations start without being awaited, and then the
                    // start action runs.
                    ShowMenuViewModelCommand.ExecuteAsync();
                    ShowDetailViewCommand.ExecuteAsync(typeof(DashboardViewModel));

                    await _startFunction();
                }
                else
                {
                    TextContent termsToDisplay = null;

                    // A date of Unix time zero counts as no stored acceptance, so the terms check
                    // is skipped.
                    if (UserSettings.HasRegistered && UserSettings.TermsAndConditionsDate != DateTimeOffset.FromUnixTimeSeconds(0))
                    {
                        termsToDisplay = await LoadTermsAndConditions();
                    }

                    // Both a newer server date and a loaded document are required; otherwise the
                    // normal menu and dashboard are shown.
                    if (_showTermsAndConditions && termsToDisplay != null)
                    {
                        await ShowTermsAndConditionsCommand.ExecuteAsync(termsToDisplay);
                    }
                    else
                    {
                        await ShowMenuViewModelCommand.ExecuteAsync();
                        await ShowDetailViewCommand.ExecuteAsync(typeof(DashboardViewModel));
                    }
                }
                _deepLinkHelper.SetAppHasInitilised();
            }
        }

        internal async Task<TextContent> LoadTermsAndConditions()
        {
            TextContent termsAndConditions = null;

            using (var cancellationTokenSource = new System.Threading.CancellationTokenSource())
            {
                // The fetch is cancelled after 4 seconds. Cancellation is ignored and leaves the
                // result null unless the document had already arrived.
                cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(4));

                try
                {
                    termsAndConditions = await DataService.GetTermsAndConditions(cancellationTokenSource.Token);

                    var localDate = UserSettings.TermsAndConditionsDate;

                    // Terms are shown only when the server's update time is more than 2 seconds
                    // later than the stored one. Example: server 10:00:05 against stored 10:00:02
                    // is a 3-second gap, so the flag is set; a 1-second gap counts as unchanged.
                    if ((termsAndConditions.DateUpdated - localDate).TotalSeconds > 2)
                    {
                        _showTermsAndConditions = true;
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception error)
                {
                    CrashService.LogException(error);
                }
            }
            return termsAndConditions;
        }

        internal async Task ShowTermsAndConditions(TextContent termsAndConditions)
        {
            if (termsAndConditions != null)
            {
                // Waits for the terms screen's result. Declining, or a null result, leaves the
                // root without dashboard or menu.
                var result = await _navigationService.Navigate<TermsAndConditionsUpdatedViewModel, TextContent, AcceptTermsResult>(termsAndConditions);

                if (result?.HasAccepted ?? false)
                {
                    await ShowDetailViewCommand.ExecuteAsync(typeof(DashboardViewModel));
                    await ShowMenuViewModelCommand.ExecuteAsync();
                }
            }
        }
        internal async Task ShowDetailsView(Type viewModelType)
        {
            if (viewModelType == null)
            {
                // A null type signs the user out and returns to the dashboard.
                Authentication.IsAuthenticated = false;
                await _navigationService.Navigate(typeof(DashboardViewModel));
            }
            else
            {
                // A view opens directly when the user is signed in or its type carries
                // AllowAnonymousAccess; otherwise sign-in opens, with the requested type passed
                // along.
                if (Authentication.IsAuthenticated || Attribute.IsDefined(viewModelType, typeof(AllowAnonymousAccessAttribute)))
                {
                    await _navigationService.Navigate(viewModelType);
                }
                else
                {
                    await _navigationService.Navigate<SignInViewModel, ViewModelNavigationParameters>(
                        new ViewModelNavigationParameters
                        {
                            ViewModelType = viewModelType
                        });
                }
            }
        }
    }
}
