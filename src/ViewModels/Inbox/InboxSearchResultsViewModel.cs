/*
 * Shows inbox messages that match the filters chosen on the search screen, loading them from the
 * data service in pages of 100. Prepare copies the search form's date range and message type into
 * this model and builds readable summary lines. Initialize then runs the first load. LoadMessages
 * handles the first load, later pages and pull-to-refresh, and uses IsBusy, IsLoadingNewPage and
 * IsRefreshing both as progress indicators and as a guard against overlapping loads. GetMessages
 * advances CurrentPage with each request and rolls it back when the call returns null, so the
 * paging state points at the next page to request.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using System.Collections.ObjectModel;

namespace Fusion.MobileHealthFund.Core.ViewModels.Inbox
{
    public class InboxSearchResultsViewModel : BaseViewModel<InboxSearchViewModel>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Stays null unless Prepare finds a selected type that has a code; it is passed as-is to
        /// the data service.
        /// </summary>
        private string
            _messageTypeCode;

        private int? _personId;
        private DateTime? _dateFrom, _dateTo;

        private bool
            _isAllMembers,
            _isLoadingNewPage,
            _isRefreshing,
            _isEmpty,
            _isPrivate,
            _hasLoadedAllPages;

        /// <summary>
        /// Serves as both the request size and the end-of-results test: a page that returns fewer
        /// messages than this marks the last page.
        /// </summary>
        private int _pageSize = 100;

        public ObservableCollection<string> SearchParameters { get; } = new ObservableCollection<string>();

        /// <summary>
        /// LoadMessages fills this collection in place rather than replacing it, so bound views
        /// receive incremental Add notifications.
        /// </summary>
        private ObservableRangeCollection<InboxMessage> _messages = new ObservableRangeCollection<InboxMessage>();

        private int _currentPage = 1;

        public InboxSearchResultsViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public ObservableRangeCollection<InboxMessage> Messages
        {
            get => _messages;
            private set
            {
                if (Equals(_messages, value)) return;
                _messages = value;
                RaisePropertyChanged(() => Messages);
            }
        }


        public override string Title => Resources.SearchInbox;

        public override string ScreenName => "inbox_search_results";

        /// <summary>
        /// Each read builds a new command instance; this one fetches the next page, while
        /// RefreshCommand restarts from page 1.
        /// </summary>
        public IMvxAsyncCommand LoadMessagesCommand =>
            new MvxAsyncCommand(() => LoadMessages(false));

        public IMvxAsyncCommand RefreshCommand =>
            new MvxAsyncCommand(() => LoadMessages(true));

        public IMvxAsyncCommand<InboxMessage> ViewMessageCommand =>
            new MvxAsyncCommand<InboxMessage>(ViewMessage);

        public string MessageTypeCode
        {
            get => _messageTypeCode;
            private set
            {
                if (string.Equals(_messageTypeCode, value, StringComparison.Ordinal)) return;
                _messageTypeCode = value;
                RaisePropertyChanged(() => MessageTypeCode);
            }
        }

        public int? PersonId
        {
            get => _personId;
            private set
            {
                if (Equals(_personId, value)) return;
                _personId = value;
                RaisePropertyChanged(() => PersonId);
            }
        }

        public DateTime? DateFrom
        {
            get => _dateFrom;
            private set
            {
                if (Equals(_dateFrom, value)) return;
                _dateFrom = value;
                RaisePropertyChanged(() => DateFrom);
            }
        }

        public DateTime? DateTo
        {
            get => _dateTo;
            private set
            {
                if (Equals(_dateTo, value)) return;
                _dateTo = value;
                RaisePropertyChanged(() => DateTo);
            }
        }

        public bool IsAllMembers
        {
            get => _isAllMembers;
            private set
            {
                if (_isAllMembers == value) return;
                _isAllMembers = value;
                RaisePropertyChanged(() => IsAllMembers);
            }
        }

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

        public bool IsPrivate
        {
            get => _isPrivate;
            private set
            {
                if (_isPrivate == value) return;
                _isPrivate = value;
                RaisePropertyChanged(() => IsPrivate);
            }
        }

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

        public int CurrentPage
        {
            get => _currentPage;
            private set
            {
                if (_currentPage == value) return;
                _currentPage = value;
                RaisePropertyChanged(() => CurrentPage);
            }
        }

        public override void Prepare(InboxSearchViewModel parameter)
        {
            // IsAllMembers is false only when the membership lists one or two people. Three or
            // more people, or no people list at all, make it true.
            if (parameter.Membership?.People != null)
            {
                if (parameter.Membership?.People.Count <= 2)
                {
                    IsAllMembers = false;
                }
                else
                {
                    IsAllMembers = true;
                }
            }
            else
            {
                IsAllMembers = true;
            }
            // The summary lines are rebuilt from scratch so that calling Prepare again does not
            // stack up old entries.
            SearchParameters.Clear();
            switch (parameter.DateSearchType)
            {
                // The preset ranges are open-ended: DateFrom is today minus the period and DateTo
                // is cleared.
                case DateSearchType.Last6Months:
                    SearchParameters.Add("Date: Within last 6 months");
                    DateFrom = DateTime.Today.AddMonths(-6);
                    DateTo = null;
                    break;
                case DateSearchType.Last12Months:
                    SearchParameters.Add("Date: Within last 12 months");
                    DateFrom = DateTime.Today.AddMonths(-12);
                    DateTo = null;
                    break;
                // A custom range may have either bound missing. Only the bounds that are present
                // get a summary line, formatted as "d MMM yyyy", which is the day without a
                // leading zero and an abbreviated month.
                case DateSearchType.Custom:
                    DateFrom = parameter.FromDate;
                    DateTo = parameter.ToDate;
                    if(parameter.FromDate != null)
                        SearchParameters.Add(Resources.MessageDateFrom + ": " + parameter.FromDate.Value.ToString("d MMM yyyy"));
                    if (parameter.ToDate != null)
                        SearchParameters.Add(Resources.MessageDateTo + ": " + parameter.ToDate.Value.ToString("d MMM yyyy"));

                    break;
            }
            // The "All" entry added by the search screen has no code, so it falls through to the
            // else branch. MessageTypeCode then stays unset, and the summary reads "All" whenever
            // types are offered.
            if (parameter.SelectedType?.Code != null)
            {
                SearchParameters.Add(Resources.MessageType + ": " + parameter.SelectedType.Name);
                MessageTypeCode = parameter.SelectedType.Code;
            }
            else if (parameter.ShowMessageTypes)
            {
                SearchParameters.Add(Resources.MessageType + ": All");
            }
        }

        #region Overrides of MvxViewModel

        /// <summary>
        /// In the MvvmCross lifecycle Prepare has already run by this point, so the filters are in
        /// place before the first page is requested.
        /// </summary>
        public override async Task Initialize()
        {
            await LoadMessages(false);
            await base.Initialize();
        }

        #endregion

        private async Task LoadMessages(bool refresh)
        {
            // If any load is already running this call does nothing, so repeated scroll or refresh
            // triggers don't start parallel requests.
            if (IsBusy || IsLoadingNewPage || IsRefreshing) return;

            IsEmpty = false;

            // These are saved so that a failed refresh can restore the paging state instead of
            // leaving it reset to page 1.
            var previousPage = CurrentPage;
            var previousHasLoadedAllPages = HasLoadedAllPages;

            if (refresh)
            {
                IsRefreshing = true;
                HasLoadedAllPages = false;
                CurrentPage = 1;
            }
            else
            {
                // Once a short page has been seen, page requests stop here until a refresh clears
                // the flag.
                if (HasLoadedAllPages) return;
                // The first page uses the main busy indicator; later pages use the page-loading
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

            // Guards against asking for a page beyond what is already held: with a page size of
            // 100, page 3 is only requested once at least 200 messages are loaded. Only a later
            // page can return early here, so its loading flag is cleared first.
            if (Messages.Count < ((CurrentPage - 1) * _pageSize))
            {
                IsLoadingNewPage = false;
                return;
            }

            var messages = await GetMessages(refresh);

            if (refresh)
            {
                // CurrentPage only moves past 1 when the call succeeded; otherwise keep the list and paging.
                if (CurrentPage > 1)
                {
                    Messages.Clear();
                }
                else
                {
                    CurrentPage = previousPage;
                    HasLoadedAllPages = previousHasLoadedAllPages;
                }
            }

            if (Messages.Count == 0)
            {
                // simulates a very quick return from server, this will reveal the web view properly
                await Task.Delay(30);
            }

            // On a successful refresh the list was cleared just above, so this replaces its
            // contents; otherwise the new page is appended. A failed call adds an empty list.
            Messages.AddRange(messages, NotifyCollectionChangedAction.Add);

            // The empty state is shown only when nothing is loaded and no alert text is set, so an
            // alert and the empty state never appear together.
            if (Messages.Count == 0 && string.IsNullOrWhiteSpace(AlertText))
            {
                IsEmpty = true;
            }

            // Whichever indicator this call raised is lowered here, which lets the next load pass
            // the guard at the top.
            if (IsBusy) IsBusy = false;
            if (IsLoadingNewPage) IsLoadingNewPage = false;
            if (IsRefreshing) IsRefreshing = false;
        }

        /// <summary>
        /// CurrentPage++ sends the current page number and leaves CurrentPage on the next one. For
        /// example, a first load sends page 1 and leaves 2; a reply of 100 messages keeps
        /// HasLoadedAllPages false, while a reply of 40 sets it. If the last page holds exactly 100
        /// messages, one more request returning 0 is needed to set the flag. The second element of
        /// DataCall's tuple is discarded.
        /// </summary>
        public async Task<IList<InboxMessage>> GetMessages(bool refresh)
        {
            var (inboxMessages, _) =
                await DataCall(ct => DataService.GetInboxMessages(DateFrom, DateTo, MessageTypeCode, null, _pageSize,
                        CurrentPage++, ct, refresh));

            if (inboxMessages == null)
            {
                // The web service call failed.
                CurrentPage--;
            }
            else
            {
                if (inboxMessages.Count < _pageSize)
                {
                    HasLoadedAllPages = true;
                }
            }

            // The caller always receives a list, empty when the call failed, so AddRange needs no
            // null check.
            return inboxMessages ?? new List<InboxMessage>();
        }

        /// <summary>
        /// Passes a getter that returns the already-loaded message instead of fetching it again,
        /// with readMessage set to true. A null message does nothing.
        /// </summary>
        private async Task ViewMessage(InboxMessage message)
        {
            if (message != null)
            {
                await _navigationService.Navigate<InboxMessageViewModel, (Func<CancellationToken, Task<InboxMessage>> messageGetter, bool readMessage)>(
                        (ct => Task.FromResult(message), true));
            }
        }
    }
}
