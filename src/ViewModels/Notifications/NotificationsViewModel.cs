/*
 * Presents a paged notification history, fetching 20 messages per request into a bindable range
 * collection. It also exposes commands for loading more, refreshing, opening a message's action
 * links and sending reactions. LoadNotifications drives every load: it checks the loading flags
 * and prepares paging state, then calls GetNotificationMessages, which sends the page request and
 * advances or rolls back CurrentPage. It then appends the results and clears the flags.
 * CurrentPage, HasLoadedAllPages and the three loading flags are shared by these two methods, and
 * while any flag is set, further loads return at once. The action and reaction commands each send
 * a partial NotificationMessage carrying only the id and the changed field.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross;
using MvvmCross.Commands;

namespace Fusion.MobileHealthFund.Core.ViewModels.Notifications
{
    public class NotificationsViewModel : BaseViewModel
    {
        /// <summary>
        /// Used both as the request size and as the last-page threshold: a reply shorter than this
        /// marks all pages loaded.
        /// </summary>
        private const int _pageSize = 20;
        private ObservableRangeCollection<NotificationMessage> _notificationMessages  = new ObservableRangeCollection<NotificationMessage>();
        /// <summary>
        /// One-based number of the next page to request; GetNotificationMessages advances it after
        /// sending and steps it back when the call returns null.
        /// </summary>
        public int CurrentPage = 1;
        private bool _isLoadingNewPage;
        private bool _isRefreshing;
        private bool _isEmpty;
        private bool _hasLoadedAllPages;

        public NotificationsViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
        }

        public override string Title => Resources.NotificationsHistory;
        public override string ScreenName => "notifications_history";

        public ObservableRangeCollection<NotificationMessage> NotificationMessages
        {
            get => _notificationMessages;
            private set
            {
                if (Equals(_notificationMessages, value)) return;
                _notificationMessages = value;
                RaisePropertyChanged(() => NotificationMessages);
            }
        }

        /// <summary>
        /// Each read of these command properties builds a new command instance, so the commands
        /// hold no state between reads.
        /// </summary>
        public IMvxAsyncCommand LoadNotificationsCommand => new MvxAsyncCommand(() => LoadNotifications(false));

        public IMvxAsyncCommand RefreshCommand => new MvxAsyncCommand(() => LoadNotifications(true));

        public IMvxAsyncCommand<NotificationMessage> NotificationPrimaryActionCommand =>
            new MvxAsyncCommand<NotificationMessage>(NotificationPrimaryAction);

        public IMvxAsyncCommand<NotificationMessage> NotificationSecondaryActionCommand =>
            new MvxAsyncCommand<NotificationMessage>(NotificationSecondaryAction);

        public IMvxAsyncCommand<NotificationMessage> NotificationPositiveReactionCommand =>
            new MvxAsyncCommand<NotificationMessage>(NotificationPositiveReaction);

        public IMvxAsyncCommand<NotificationMessage> NotificationNegativeReactionCommand =>
            new MvxAsyncCommand<NotificationMessage>(NotificationNegativeReaction);

        public bool IsLoadingNewPage
        {
            get => _isLoadingNewPage;
            private set
            {
                if (_isLoadingNewPage == value) return;
                _isLoadingNewPage = value;
                RaisePropertyChanged(() => IsLoadingNewPage);
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            private set
            {
                if (_isRefreshing == value) return;
                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        public bool IsEmpty
        {
            get => _isEmpty;
            private set
            {
                if (_isEmpty == value) return;
                _isEmpty = value;
                RaisePropertyChanged(() => IsEmpty);
            }
        }

        /// <summary>
        /// Indicates whether there is any more message to load before
        /// the historical messages
        /// </summary>
        public bool HasLoadedAllPages
        {
            get => _hasLoadedAllPages;
            private set
            {
                if (_hasLoadedAllPages == value) return;
                _hasLoadedAllPages = value;
                RaisePropertyChanged(() => HasLoadedAllPages);
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Loading as a refresh resets paging to page 1 and raises IsRefreshing rather than
            // IsBusy.
            await LoadNotifications(true);
        }

        private async Task LoadNotifications(bool refresh)
        {
            // A load started while another is running is dropped rather than queued.
            if (IsBusy || IsLoadingNewPage || IsRefreshing)
                return;
            IsEmpty = false;
            // Saved so that a failed refresh can restore the paging position of the list still on
            // screen.
            var previousPage = CurrentPage;
            var previousHasLoadedAllPages = HasLoadedAllPages;

            if (refresh)
            {
                IsRefreshing = true;
                HasLoadedAllPages = false;
                CurrentPage = 1;
                IsRefreshing = true;
            }
            else
            {
                if (HasLoadedAllPages)
                    return;
                // The first page uses the general busy indicator; later pages use the page-loading
                // indicator.
                if (CurrentPage == 1)
                {
                    IsBusy = true;
                }
                else
                {
                    IsLoadingNewPage = true;
                }
            }

            // Skips the request when the list holds fewer items than the pages already requested
            // would give, e.g. CurrentPage 3 with 35 items, since 35 < 40. Only later pages can
            // reach this, as (1 - 1) * 20 is 0, so only IsLoadingNewPage needs resetting.
            if (NotificationMessages.Count() < (CurrentPage - 1) * _pageSize)
            { 
                IsLoadingNewPage = false;
                return;
            }

            var notificationMessages = await GetNotificationMessages(refresh);
            if (refresh)
            {
                // CurrentPage only moves past 1 when the call succeeded; otherwise keep the list and paging.
                if (CurrentPage > 1)
                {
                    // Example: a refresh from page 4 sends page 1 and CurrentPage becomes 2, so
                    // the old items are dropped before the fresh page is added. Had the call
                    // failed, CurrentPage would be back at 1, and page 4 with its flag is
                    // restored.
                    NotificationMessages.Clear();
                }
                else
                {
                    CurrentPage = previousPage;
                    HasLoadedAllPages = previousHasLoadedAllPages;
                }
            }

            if (NotificationMessages.Count == 0)
            {
                //IMPORTANT: This workaround is required because SetPropertyAlert is
                //clearing alert test and updating IsEmpty without knowing
                //if the page is empty or not
                await Task.Delay(30);
            }

            // After a failed call this adds an empty list, leaving the items unchanged.
            NotificationMessages.AddRange(notificationMessages, NotifyCollectionChangedAction.Add);

            // The empty state is raised only when no alert text is set, so an alert and the empty
            // view are not shown together.
            if (NotificationMessages.Count == 0 &&
                string.IsNullOrWhiteSpace(AlertText))
            {
                IsEmpty = true;
            }

            // Each flag is cleared only if set, whichever one this load raised.
            if (IsBusy)
            {
                IsBusy = false;
            }

            if (IsLoadingNewPage)
            { 
                IsLoadingNewPage = false;
            }

            if (IsRefreshing)
            {
                IsRefreshing = false;
            }
        }

        private async Task<IList<NotificationMessage>> GetNotificationMessages(bool refresh)
        {
            // The post-increment sends the current page number and leaves CurrentPage pointing at
            // the next one, e.g. it sends 1 and leaves 2.
            var notificationParams = new NotificationsParams
            {
                pageNumber = CurrentPage++,
                pageSize = _pageSize,
                includeHistory = true
            };
            // The refresh flag is passed through to the data service along with the cancellation
            // token.
            var notificationMessages = await DataCall(ct => DataService.GetNotifications(ct, notificationParams, refresh));

            if (notificationMessages == null)
            {
                //in case of exception or refreshing, we don't want
                //to alter current page number
                CurrentPage--;
            }
            else if (notificationMessages.Count < _pageSize)
            {
                // A reply of 0 to 19 items means there is nothing beyond this page. Exactly 20
                // leaves paging open, so a further request may return an empty page.
                HasLoadedAllPages = true;
            }
            // Callers always get a list, never null, so AddRange can run without a check.
            return notificationMessages ?? new List<NotificationMessage>();
        }

        private async Task NotificationPrimaryAction(NotificationMessage notification)
        {
            // The link is opened and reported only when it is non-blank and parses as an absolute
            // URI; a null notification or a relative link does nothing.
            if (!string.IsNullOrWhiteSpace(notification?.PrimaryActionUrl) &&
                Uri.TryCreate(notification.PrimaryActionUrl, UriKind.Absolute, out var uri))
            {
                await OpenUrl(notification.PrimaryActionUrl);

                // Only the id and the action flag are set, so every other field of the update
                // keeps its default value.
                var notificationUpdate = new NotificationMessage
                {
                    NotificationId = notification.NotificationId,
                    PrimaryAction = true
                };
                await BackgroundDataCall(ct => DataService.UpdateNotification(notificationUpdate, ct));
            }
        }

        private async Task NotificationSecondaryAction(NotificationMessage notification)
        {
            if (!string.IsNullOrWhiteSpace(notification?.SecondaryActionUrl) &&
                Uri.TryCreate(notification.SecondaryActionUrl, UriKind.Absolute, out var uri))
            {
                // Same flow as the primary action, but reports SecondaryAction.
                await OpenUrl(notification.SecondaryActionUrl);
                
                var notificationUpdate = new NotificationMessage
                {
                    NotificationId = notification.NotificationId,
                    SecondaryAction = true
                };
                await BackgroundDataCall(ct => DataService.UpdateNotification(notificationUpdate, ct));
            }
        }

        private async Task NotificationPositiveReaction(NotificationMessage notification)
        {
            // Repeating the current reaction sends nothing; a null or negative reaction can be
            // changed to positive.
            if (notification != null && notification.Reaction != true)
            {
                // Set on the local item before the server call, so a second tap arriving while the
                // update is pending sees the new value and is skipped.
                notification.Reaction = true;
                var notificationUpdate = new NotificationMessage
                {
                    NotificationId = notification.NotificationId,
                    Reaction = true
                };
                await BackgroundDataCall(ct => DataService.UpdateNotification(notificationUpdate, ct));
            }
        }

        private async Task NotificationNegativeReaction(NotificationMessage notification)
        {
            // Mirror of the positive case: only a null or positive reaction is switched to false
            // and reported.
            if (notification != null && notification.Reaction != false)
            {
                notification.Reaction = false;

                var notificationUpdate = new NotificationMessage
                {
                    NotificationId = notification.NotificationId,
                    Reaction = false
                };
                await BackgroundDataCall(ct => DataService.UpdateNotification(notificationUpdate, ct));
            }
        }
    }
}
