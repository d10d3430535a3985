/*
 * Shows a paged inbox for the signed-in membership. Initialize loads the membership, builds People
 * with an "All" entry (PersonId 0) at the front and selects it. That selection runs
 * OnSelectedPersonChanged, which resets paging, clears Messages and starts LoadMessages.
 * LoadMessages appends pages of up to 100 messages fetched by GetMessages, with CurrentPage and
 * HasLoadedAllPages as shared paging state. The IsBusy, IsLoadingNewPage and IsRefreshing flags
 * act as a guard so only one load runs at a time. A person change during a load is caught after
 * the fetch, and the load restarts for the new person.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Inbox
{
    public class InboxViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// Page size sent to the service; a page with fewer items than this marks the end of the
        /// inbox.
        /// </summary>
        private const int _pageSize = 100;

        private ObservableRangeCollection<InboxMessage> _messages = new ObservableRangeCollection<InboxMessage>();

        private Models.Membership _membership;

        private IList<Person> _people;

        private Person _selectedPerson;

        private bool _isAllMembers;

        private bool _isLoadingNewPage;

        private bool _isRefreshing;

        private bool _isEmpty;

        /// <summary>
        /// Number of the next page to request, not of the last one loaded: it becomes 2 after the
        /// first page arrives.
        /// </summary>
        private int _currentPage = 1;

        private bool _hasLoadedAllPages;

        private IList<ISelectableItem> _selectableMembers;

        public InboxViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.Inbox;

        public override string ScreenName => "inbox";

        public ObservableRangeCollection<InboxMessage> Messages
        {
            get => _messages;
            private set
            {
                if (Equals(_messages, value))
                {
                    return;
                }

                _messages = value;
                RaisePropertyChanged(() => Messages);
            }
        }

        public Models.Membership Membership
        {
            get => _membership;
            private set
            {
                if (Equals(_membership, value))
                {
                    return;
                }

                _membership = value;
                // The command property builds a new command on each read, so announcing it makes
                // bindings pick up one whose can-execute reflects the new membership.
                RaisePropertyChanged(() => MemberSelectionCommand);
                RaisePropertyChanged(() => Membership);
            }
        }

        public IList<Person> People
        {
            get => _people;
            private set
            {
                if (Equals(_people, value))
                {
                    return;
                }

                _people = value;
                RaisePropertyChanged(() => People);
            }
        }

        public Person SelectedPerson
        {
            get => _selectedPerson;
            set
            {
                if (Equals(_selectedPerson, value))
                {
                    return;
                }

                _selectedPerson = value;
                // The reset and reload start before the SelectedPerson change is announced.
                OnSelectedPersonChanged();
                RaisePropertyChanged(() => SelectedPerson);
            }
        }

        public IMvxAsyncCommand<InboxMessage> ViewMessageCommand => new MvxAsyncCommand<InboxMessage>(ViewMessage);

        public IMvxAsyncCommand LoadMessagesCommand => new MvxAsyncCommand(() => LoadMessages(false));

        public IMvxAsyncCommand RefreshCommand => new MvxAsyncCommand(() => LoadMessages(true));

        public IMvxAsyncCommand MemberSelectionCommand => new MvxAsyncCommand(ShowMemberSelection, CanShowMemberSelection);

        public IMvxAsyncCommand SearchCommand => new MvxAsyncCommand(ShowSearch);

        public bool IsAllMembers
        {
            get => _isAllMembers;
            private set
            {
                if (_isAllMembers == value)
                {
                    return;
                }

                _isAllMembers = value;
                RaisePropertyChanged(() => IsAllMembers);
            }
        }

        public bool IsLoadingNewPage
        {
            get => _isLoadingNewPage;
            private set
            {
                if (_isLoadingNewPage == value)
                {
                    return;
                }

                _isLoadingNewPage = value;
                RaisePropertyChanged(() => IsLoadingNewPage);
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            private set
            {
                if (_isRefreshing == value)
                {
                    return;
                }

                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        public bool IsEmpty
        {
            get => _isEmpty;
            private set
            {
                if (_isEmpty == value)
                {
                    return;
                }

                _isEmpty = value;
                RaisePropertyChanged(() => IsEmpty);
            }
        }

        public int CurrentPage
        {
            get => _currentPage;
            private set
            {
                if (_currentPage == value)
                {
                    return;
                }

                _currentPage = value;
                RaisePropertyChanged(() => CurrentPage);
            }
        }

        public bool HasLoadedAllPages
        {
            get => _hasLoadedAllPages;
            private set
            {
                if (_hasLoadedAllPages == value)
                {
                    return;
                }

                _hasLoadedAllPages = value;
                RaisePropertyChanged(() => HasLoadedAllPages);
            }
        }

        public void OnSelectedPersonChanged()
        {
            // Paging starts over for each person, so the next load requests page 1 into an empty
            // list.
            CurrentPage = 1;
            HasLoadedAllPages = false;
            Messages.Clear();

            if (SelectedPerson == null)
            {
                return;
            }

            // The "All" entry has PersonId 0. With three or more entries, choosing All sets
            // IsAllMembers. With All plus one member (count 2), it stays false even when All is
            // chosen. A null People gives true.
            if (People != null && (People.Count <= 2 || SelectedPerson.PersonId > 0))
            {
                IsAllMembers = false;
            }
            else
            {
                IsAllMembers = true;
            }

            // Not awaited. If a load is already running, the guard in LoadMessages returns at
            // once; the running load then sees the person change after its fetch and starts again.
            LoadMessagesCommand.ExecuteAsync();
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            
            if (IsAuthenticated)
            {
                Membership = await DataCall(DataService.GetMembership);
                People = Membership?.People?.ToList();
                // "All" goes first so FirstOrDefault selects it, and setting SelectedPerson
                // triggers the first load.
                People?.Insert(0, new Person{ PersonId = 0, GivenName = "All" });
                SelectedPerson = People?.FirstOrDefault();
            }
            else
            {
                // Signed out, no person is selected, so no messages are requested.
                Membership = null;
                SelectedPerson = null;
            }

            MemberSelectionCommand.RaiseCanExecuteChanged();
        }

        private async Task ViewMessage(InboxMessage message)
        {
            if (message == null)
            {
                return;
            }

            // The message screen receives a loader function; here it just returns the message
            // already in the list and ignores the cancellation token.
            await _navigationService.Navigate<InboxMessageViewModel, (Func<CancellationToken, Task<InboxMessage>>, bool)>(((ct) => Task.FromResult(message), false));
        }

        private async Task LoadMessages(bool refresh)
        {
            // Any of these three flags being set means a load is in progress, so a second call
            // ends here.
            if (IsBusy || IsLoadingNewPage || IsRefreshing)
            {
                return;
            }

            IsEmpty = false;
            // With a private person or none, the list is emptied and no request is made. No busy
            // flag has been set yet, so nothing needs clearing.
            if (SelectedPerson == null || SelectedPerson.IsPrivate)
            {
                if (Messages.Any())
                {
                    Messages.Clear();
                }

                return;
            }

            // Saved before a refresh resets them, so a failed refresh can put them back.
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
                // After a short page, nothing more is fetched until a refresh or a person change
                // resets this flag.
                if (HasLoadedAllPages)
                {
                    return;
                }

                // Page 1 is tracked with IsBusy and later pages with IsLoadingNewPage; either one
                // blocks a second load.
                if (CurrentPage == 1)
                {
                    IsBusy = true;
                }
                else
                {
                    IsLoadingNewPage = true;
                }
            }

            // Stops when fewer messages are shown than the earlier pages should hold, e.g. page 3
            // needs at least 200; only a later page can get here, so its flag is cleared.
            if (Messages.Count() < (CurrentPage - 1) * _pageSize)
            {
                IsLoadingNewPage = false;
                return;
            }
            
            // Captured before the await so it can be compared with SelectedPerson once the fetch
            // returns.
            var person = SelectedPerson;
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

            // The 30 ms pause for an empty list comes before the person check, so a change made
            // during the pause is still caught.
            if (Messages.Count == 0)
            {
                await Task.Delay(30);
            }

            // The person changed while this page was loading, so its messages are dropped and the
            // load starts again for the current person.
            if (!Equals(person, SelectedPerson))
            {
                // Flags and paging are cleared first; otherwise the guard at the top of
                // LoadMessages would end the restarted call at once.
                IsBusy = false;
                IsLoadingNewPage = false;
                IsRefreshing = false;
                CurrentPage = 1;
                HasLoadedAllPages = false;
                await LoadMessages(false);
                return;
            }

            Messages.AddRange(messages, System.Collections.Specialized.NotifyCollectionChangedAction.Add);

            // IsEmpty stays false while AlertText holds text, so an empty list shown with an alert
            // does not count as an empty inbox.
            IsEmpty = Messages.Count == 0 && string.IsNullOrWhiteSpace(AlertText);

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

        private async Task<IList<InboxMessage>> GetMessages(bool refresh)
        {
            var response = await DataCall((c) =>
            {
                // CurrentPage++ passes the current number and advances it before the request
                // finishes. For example, with CurrentPage 3, page 3 is requested and CurrentPage
                // becomes 4.
                return DataService.GetInboxMessages(null, null, null, null, _pageSize, CurrentPage++, c, refresh);
            }, null, null, false);
            
            var result = response.Item1;
            // A null result counts as a failure: the number steps back, so the same page is
            // requested next time.
            if (result == null)
            {
                CurrentPage--;
            }
            else
            {
                // CurrentPage 2 here means page 1 has just arrived, so the new-messages flag is
                // cleared and the access time is stored.
                if (CurrentPage == 2)
                {
                    InboxHelper.HasNewMessages = false;
                    UserSettings.InboxAccessedDate = DateTimeOffset.UtcNow;
                }

                // For example, 40 messages end the paging. Exactly 100 leave it open, so one more
                // request is made, and an empty reply then ends it.
                if (result.Count < _pageSize)
                {
                    HasLoadedAllPages = true;
                }
            }

            if (result == null)
            {
                // Callers get an empty list instead of null, so AddRange needs no check.
                result = new List<InboxMessage>();        
            }

            return result;
        }

        private async Task ShowMemberSelection()
        {
            // Membership.People holds no "All" entry, since People is a separate copy, so the
            // selector opens only for two or more members.
            if (Membership != null && Membership.People.Count() > 1)
            {
                if (_selectableMembers == null)
                {
                    // Built once from People, including "All", and reused on later openings.
                    _selectableMembers = new List<ISelectableItem>(People);
                }

                var member = await _navigationService.Navigate<ItemSelectionViewModel, ItemSelectionModel, ISelectableItem>(new ItemSelectionModel { Items = _selectableMembers, SelectedItem = SelectedPerson });
                if (member != null)
                {
                    // A null result leaves the person unchanged. Choosing a different person
                    // resets paging and reloads through the SelectedPerson setter.
                    SelectedPerson = member as Person;
                }
            }
        }

        private bool CanShowMemberSelection()
        {
            return Membership != null && Membership.People.Count() > 1;
        }

        private async Task ShowSearch()
        {
            await _navigationService.Navigate<InboxSearchViewModel>();
        }
    }
}
