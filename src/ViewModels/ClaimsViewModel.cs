/*
 * Drives the claims list screen for one selected covered person, or for an all-members entry,
 * loading claims page by page through DataService. The first page is prefixed with submitted
 * claims from GetSubmittedClaims. Choosing a person, through Initialize, the member picker or
 * UpdateMemberOnWebCommand, runs OnSelectedPersonChanged, which resets paging and starts
 * LoadClaims. LoadClaims and GetClaims share CurrentPage, HasLoadedAllPages and the busy flags. A
 * version counter lets a load that finishes after the person changed discard its page and start
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Fusion.MobileHealthFund.Core.ViewModels.AddClaim;
using System.Collections.Specialized;
using Fusion.MobileHealthFund.Core.Services;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    /// <summary>
    /// Commands are expression-bodied, so every read of a command property builds a new command
    /// instance.
    /// </summary>
    public class ClaimsViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Fixed number of claims requested per page; a page with fewer items marks the end of the
        /// list.
        /// </summary>
        private const int _pageSize = 20;
        /// <summary>
        /// Number of submitted claims placed at the head of Claims by the last page-1 load,
        /// subtracted when checking how many server pages the list holds.
        /// </summary>
        private int _submittedClaimsCount = 0;
        /// <summary>
        /// Incremented on every person change; LoadClaims captures it before awaiting and compares
        /// afterwards to detect a stale result.
        /// </summary>
        private int _loadVersion = 0;

        private Models.Membership _membership;
        public Models.Membership Membership
        {
            get => _membership;
            private set
            {
                if (Equals(_membership, value))
                    return;

                _membership = value;

                // Bindings re-read MemberSelectionCommand and get a new instance whose CanExecute
                // reflects the new membership.
                RaisePropertyChanged(() => MemberSelectionCommand);
                RaisePropertyChanged(() => UpdateMemberOnWebCommand);
                RaisePropertyChanged(() => Membership);
            }
        }

        private Person _selectedPerson;
        public Person SelectedPerson
        {
            get => _selectedPerson;
            set
            {
                if (Equals(_selectedPerson, value))
                    return;

                _selectedPerson = value;

                OnSelectedPersonChanged();
                RaisePropertyChanged(() => SelectedPerson);
            }
        }


        public IMvxAsyncCommand AddClaimCommand => new MvxAsyncCommand(ShowAddClaim);
        public IMvxAsyncCommand<Claim> ViewClaimCommand => new MvxAsyncCommand<Claim>(ViewClaim);

        public IMvxAsyncCommand LoadClaimsCommand => new MvxAsyncCommand(() => LoadClaims(false));
        public IMvxAsyncCommand RefreshCommand => new MvxAsyncCommand(() => LoadClaims(true));

        public IMvxAsyncCommand MemberSelectionCommand => new MvxAsyncCommand(ShowMemberSelection, CanShowMemberSelection);
        public IMvxAsyncCommand SearchCommand => new MvxAsyncCommand(ShowSearch);


        public override string Title => Resources.Claims;
        public override string Subtitle => Resources.Claims;

        public override string ScreenName => "claims_overview";

        public bool HelpVisible = true;

        private bool _isAllMembers = false;
        public bool IsAllMembers
        {
            get => _isAllMembers;
            private set
            {
                if (_isAllMembers == value)
                    return;

                _isAllMembers = value;
                RaisePropertyChanged(() => IsAllMembers);
            }
        }

        private ObservableRangeCollection<Claim> _claims = new ObservableRangeCollection<Claim>();
        public ObservableRangeCollection<Claim> Claims
        {
            get => _claims;
            private set
            {
                if (Equals(_claims, value))
                    return;

                _claims = value;
                RaisePropertyChanged(() => Claims);
            }
        }

        /// <summary>
        /// Number of the next page to request; GetClaims post-increments it, so after page 1 loads
        /// it holds 2.
        /// </summary>
        public int CurrentPage = 1;

        private bool _isLoadingNewPage = false;
        public bool IsLoadingNewPage
        {
            get => _isLoadingNewPage;
            private set
            {
                if (_isLoadingNewPage == value)
                    return;

                _isLoadingNewPage = value;
                RaisePropertyChanged(() => IsLoadingNewPage);
            }
        }

        private bool _isRefreshing = false;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            private set
            {
                if (_isRefreshing == value)
                    return;

                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        private bool _isEmpty;
        public bool IsEmpty
        {
            get => _isEmpty;
            private set
            {
                if (_isEmpty == value)
                    return;

                _isEmpty = value;
                RaisePropertyChanged(() => IsEmpty);
            }
        }

        private bool _hasLoadedAllPages;
        public bool HasLoadedAllPages
        {
            get => _hasLoadedAllPages;
            private set
            {
                if (_hasLoadedAllPages == value)
                    return;

                _hasLoadedAllPages = value;
                RaisePropertyChanged(() => HasLoadedAllPages);
            }
        }

        /// <summary>
        /// Order matters: the running call is cancelled and the version bumped before paging is
        /// reset, so an in-flight load sees the mismatch. A PersonId of zero or less selects the
        /// all-members view. A null person only clears the list.
        /// </summary>
        public void OnSelectedPersonChanged()
        {
            CancelCurrentDataCall();
            _loadVersion++;
            CurrentPage = 1;
            HasLoadedAllPages = false;

            Claims.Clear();
            _submittedClaimsCount = 0;

            if (SelectedPerson == null)
                return;

            if (SelectedPerson.PersonId > 0)
            {
                IsAllMembers = false;
            }
            else
            {
                IsAllMembers = true;
            }

            // If an earlier load is still awaiting, this call stops at LoadClaims' busy guard;
            // that earlier load then notices the version change and reloads for the new person.
            LoadClaimsCommand.ExecuteAsync();
        }

        public ClaimsViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        /// <summary>
        /// Membership is fetched only when authenticated. The stored person id is matched among
        /// covered people, falling back to the first covered person. Assigning SelectedPerson
        /// starts the first claims load.
        /// </summary>
        public async override Task Initialize()
        {
            await base.Initialize();

            if (IsAuthenticated)
            {
                Membership = await DataCall(DataService.GetMembership, null, null, true);
                var personId = await UserSettings.GetPersonId();

                var coveredPeople = Membership?.People?.Where(p => !p.NotCovered)?.ToList();
                if (coveredPeople != null)
                {
                    var person = coveredPeople.FirstOrDefault(p => p.PersonId == personId)
                        ?? coveredPeople.FirstOrDefault();

                    if (person != null)
                        SelectedPerson = person;
                }
            }
            else
            {
                Membership = null;
                SelectedPerson = null;
            }


            MemberSelectionCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Claims with a positive PersonId open the claim detail screen with the flag true; others
        /// open the submitted-claim screen.
        /// </summary>
        async Task ViewClaim(Claim claim)
        {
            if (claim == null)
                return;

            if (claim.PersonId > 0)
            {
                await _navigationService.Navigate<ClaimViewModel, (Claim, bool)>((claim, true));
            }
            else
            {
                await _navigationService.Navigate<ClaimSubmittedViewModel, Claim>(claim);
            }
        }

        async Task ShowAddClaim()
        {
            await _navigationService.Navigate<IntroViewModel>();
        }

        /// <summary>
        /// Runs one load at a time; any busy flag makes further calls return at once. Private or
        /// missing persons get an emptied list and no request.
        /// </summary>
        async Task LoadClaims(bool refresh)
        {
            if (IsBusy || IsLoadingNewPage || IsRefreshing)
                return;

            IsEmpty = false;

            if (SelectedPerson == null || SelectedPerson.IsPrivate)
            {
                if (Claims.Any())
                    Claims.Clear();

                return;
            }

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

                // The first page shows the full busy state; later pages show the paging indicator
                // instead.
                if (CurrentPage == 1)
                    IsBusy = true;
                else
                    IsLoadingNewPage = true;
            }

            // Stops when the list holds fewer fetched claims than the pages already counted.
            // Example: CurrentPage 3 with 2 submitted claims needs at least 40 fetched; 30 items
            // give 28 < 40, so nothing is requested.
            var hasUnconfirmedSubmittedClaims = Claims.Count - _submittedClaimsCount < (CurrentPage - 1) * _pageSize;
            if (hasUnconfirmedSubmittedClaims)
            {
                IsBusy = false;
                IsLoadingNewPage = false;
                IsRefreshing = false;
                return;
            }

            var loadVersion = _loadVersion;
            IList<Claim> submittedClaims = null;
            // Submitted claims are fetched only with page 1, and their count is stored for the
            // check above.
            if (CurrentPage == 1)
            {
                if (submittedClaims == null)
                {
                    submittedClaims = await DataService.GetSubmittedClaims();
                    _submittedClaimsCount = submittedClaims?.Count ?? 0;
                }
                else
                {
                    _submittedClaimsCount = 0;
                }
            }

            // load page
            var claims = await GetClaims(refresh);

            // The selected person changed while this page was loading, so the page is dropped and
            // the first page for the current person is loaded instead.
            if (loadVersion != _loadVersion)
            {
                IsBusy = false;
                IsLoadingNewPage = false;
                IsRefreshing = false;
                CurrentPage = 1;
                HasLoadedAllPages = false;
                _submittedClaimsCount = 0;
                // The three flags were just cleared, so this call passes the busy guard and
                // requests page 1 for the current person.
                await LoadClaims(false);
                return;
            }

            // CurrentPage only moves past 1 when a refresh succeeded; otherwise keep the list and
            // paging, and add nothing to it.
            if (refresh && CurrentPage == 1)
            {
                CurrentPage = previousPage;
                HasLoadedAllPages = previousHasLoadedAllPages;
                refresh = false;
                submittedClaims = null;
            }

            // Submitted claims go ahead of the first fetched page.
            if (submittedClaims != null && submittedClaims.Count > 0)
            {
                // add to temp list
                claims = submittedClaims.Concat(claims).ToList();
            }


            // A refresh clears the old list only after new data arrived, so the previous claims
            // stay visible while refreshing.
            if (refresh)
                Claims.Clear();

            if (Claims.Count == 0)
                await Task.Delay(30);

            Claims.AddRange(claims, NotifyCollectionChangedAction.Add);


            // The empty state is shown only when no alert text is set.
            IsEmpty = Claims.Count == 0 && string.IsNullOrWhiteSpace(AlertText);

            if (IsBusy)
                IsBusy = false;

            if (IsLoadingNewPage)
                IsLoadingNewPage = false;

            if (IsRefreshing)
                IsRefreshing = false;
        }

        /// <summary>
        /// The page number sent is CurrentPage before the increment. A null result rolls the
        /// counter back, so the same page is requested next time. Example: page 3 returning 7
        /// claims sets HasLoadedAllPages, leaving CurrentPage at 4. A missing or non-positive
        /// PersonId sends a null personId for all members. A null result is returned as an empty
        /// list.
        /// </summary>
        public async Task<IList<Claim>> GetClaims(bool refresh)
        {
            var searchParams = new ClaimSearchParams
            {
                claimTypeCode = "All",

                pageNumber = CurrentPage++,
                pageSize = _pageSize,
                personId = SelectedPerson?.PersonId > 0 ? SelectedPerson.PersonId : default(int?)
            };

            var result = await DataCall(c => DataService.GetClaims(searchParams, c, refresh));

            if (result.Item1 == null)
            {
                CurrentPage--;
            }
            else if (result.Item1.Count < _pageSize)
                HasLoadedAllPages = true;

            return result.Item1 ?? new List<Claim>();
        }

        /// <summary>
        /// The selectable list of covered people is built on first use and reused on later opens. A
        /// returned item that isn't a Person sets SelectedPerson to null, which clears the list
        /// without loading.
        /// </summary>
        private async Task ShowMemberSelection()
        {
            if (Membership != null && Membership.HasMultipleCoveredPeople)
            {
                if (_selectableMembers == null)
                {
                    var items = Membership.People.Where(p => !p.NotCovered).OfType<ISelectableItem>().ToList();
                    _selectableMembers = new List<ISelectableItem>(items);
                }

                var selectedPerson = await _navigationService.Navigate<ItemSelectionViewModel, ItemSelectionModel, ISelectableItem>(
                    new ItemSelectionModel()
                    {
                        Items = _selectableMembers,
                        SelectedItem = SelectedPerson
                    });

                if (selectedPerson != null)
                {
                    SelectedPerson = selectedPerson as Person;
                }
            }
        }

        /// <summary>
        /// The picker is only offered when the membership has more than one covered person.
        /// </summary>
        private bool CanShowMemberSelection() => Membership != null && Membership.HasMultipleCoveredPeople;

        private async Task ShowSearch()
        {
            await _navigationService.Navigate<ClaimSearchViewModel>();
        }

        IList<ISelectableItem> _selectableMembers;

        public IMvxCommand<int> UpdateMemberOnWebCommand => new MvxCommand<int>(UpdateMemberOnWeb);
        /// <summary>
        /// Searches all people in the membership, covered or not; an unknown id leaves the
        /// selection unchanged.
        /// </summary>
        private void UpdateMemberOnWeb(int personId)
        {
            var selectedPerson = Membership?.People?.FirstOrDefault(p => p.PersonId == personId);
            if (selectedPerson != null)
                SelectedPerson = selectedPerson;
        }
    }
}
