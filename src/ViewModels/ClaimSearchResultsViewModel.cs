/*
 * Shows one page at a time of claims found with the search choices from a ClaimSearchViewModel,
 * and adds more pages as the list grows. Prepare turns those choices into the filter properties
 * and the readable SearchParameters lines. Initialize then calls LoadClaims, which calls GetClaims
 * for each page. The shared _page counter and HasLoadedAllPages decide which page to fetch next,
 * and when to stop. The busy flags keep two loads from running at once.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    public class ClaimSearchResultsViewModel : BaseViewModel<ClaimSearchViewModel>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// One readable line per active filter, rebuilt from the start on each Prepare.
        /// </summary>
        public ObservableCollection<string> SearchParameters { get; } = new ObservableCollection<string>();

        ObservableRangeCollection<Claim> _claims = new ObservableRangeCollection<Claim>();

        public ClaimSearchResultsViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        /// <summary>
        /// The list the view binds to; LoadClaims appends each page here with AddRange, or clears
        /// it.
        /// </summary>
        public ObservableRangeCollection<Claim> Claims
        {
            get => _claims;
            private set {
                if (Equals(_claims, value))
                    return;

                _claims = value;
                RaisePropertyChanged(() => Claims);
            }
        }

        public override string Title => Resources.SearchClaims;

        public override string ScreenName => "claims_overview";

        /// <summary>
        /// Each access of these expression-bodied properties builds a new command instance.
        /// </summary>
        public IMvxAsyncCommand LoadClaimsCommand =>
            new MvxAsyncCommand(() => LoadClaims());

        public IMvxAsyncCommand RefreshCommand =>
            new MvxAsyncCommand(() => LoadClaims(true));

        public IMvxAsyncCommand<Claim> ViewClaimCommand =>
            new MvxAsyncCommand<Claim>(ViewClaim);

        private string _claimTypeCode;
        public string ClaimTypeCode
        {
            get { return _claimTypeCode; }
            set
            {
                if (string.Equals(_claimTypeCode, value, StringComparison.Ordinal))
                    return;

                _claimTypeCode = value;
                RaisePropertyChanged(() => ClaimTypeCode);
            }
        }

        private int? _personId;
        public int? PersonId
        {
            get { return _personId; }
            set
            {
                if (_personId.Equals(value))
                    return;

                _personId = value;
                RaisePropertyChanged(() => PersonId);
            }
        }

        private DateTime? _dateFrom;
        public DateTime? DateFrom
        {
            get { return _dateFrom; }
            set
            {
                if (_dateFrom.Equals(value))
                    return;

                _dateFrom = value;
                RaisePropertyChanged(() => DateFrom);
            }
        }

        private DateTime? _dateTo;
        public DateTime? DateTo
        {
            get { return _dateTo; }
            set
            {
                if (_dateTo.Equals(value))
                    return;

                _dateTo = value;
                RaisePropertyChanged(() => DateTo);
            }
        }

        private bool _isAllMembers;
        public bool IsAllMembers
        {
            get { return _isAllMembers; }
            private set
            {
                if (_isAllMembers == value)
                    return;

                _isAllMembers = value;
                RaisePropertyChanged(() => IsAllMembers);
            }
        }

        private bool _isLoadingNewPage;
        public bool IsLoadingNewPage
        {
            get { return _isLoadingNewPage; }
            private set
            {
                if (_isLoadingNewPage == value)
                    return;

                _isLoadingNewPage = value;
                RaisePropertyChanged(() => IsLoadingNewPage);
            }
        }

        private bool _isRefreshing;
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
            get { return _isEmpty; }
            private set
            {
                if (_isEmpty == value)
                    return;

                _isEmpty = value;
                RaisePropertyChanged(() => IsEmpty);
            }
        }
        private bool _isPrivate;
        public bool IsPrivate
        {
            get => _isPrivate;
            private set
            {
                if (_isPrivate == value)
                    return;

                _isPrivate = value;
                RaisePropertyChanged(() => IsPrivate);
            }
        }

        private bool _hasLoadedAllPages;
        public bool HasLoadedAllPages
        {
            get { return _hasLoadedAllPages; }
            private set
            {
                if (_hasLoadedAllPages == value)
                    return;

                _hasLoadedAllPages = value;
                RaisePropertyChanged(() => HasLoadedAllPages);
            }
        }




        /// <summary>
        /// _page is the next page number to request, counted from 1; GetClaims moves it forward,
        /// and LoadClaims resets it on refresh.
        /// </summary>
        private int _page = 1;
        private int _pageSize = 20;

        public override void Prepare(ClaimSearchViewModel parameter)
        {
            // No person, or a PersonId of zero or less, means every member.
            IsAllMembers = parameter.SelectedPerson == null || !(parameter.SelectedPerson.PersonId > 0);
            IsPrivate = parameter.SelectedPerson != null && parameter.SelectedPerson.IsPrivate;

            SearchParameters.Clear();
            Console.WriteLine("Prepare");
            // Preset ranges start DateFrom at today minus 6 or 12 months and leave DateTo open, so
            // a search made on 15 Aug covers 15 Feb onward for Last6Months.
            switch (parameter.ClaimDateSearchType)
            {
                case DateSearchType.Last6Months:
                    SearchParameters.Add("Claim made: Within last 6 months");
                    DateFrom = DateTime.Today.AddMonths(-6);
                    DateTo = null;
                    break;
                case DateSearchType.Last12Months:
                    SearchParameters.Add("Claim made: Within last 12 months");
                    DateFrom = DateTime.Today.AddMonths(-12);
                    DateTo = null;
                    break;
                // Each custom bound only becomes a filter line when it was given; a null bound
                // leaves that side of the range open.
                case DateSearchType.Custom:
                    DateFrom = parameter.CustomServiceFromDate;
                    DateTo = parameter.CustomServiceToDate;

                    if (parameter.CustomServiceFromDate != null)
                        SearchParameters.Add("Service date from: " + parameter.CustomServiceFromDate.Value.ToString("d MMM yyyy"));

                    if (parameter.CustomServiceToDate != null)
                        SearchParameters.Add("Service date to: " + parameter.CustomServiceToDate.Value.ToString("d MMM yyyy"));

                    break;
            }

            if (parameter.SelectedPerson != null && parameter.SelectedPerson.PersonId > 0)
            {
                PersonId = parameter.SelectedPerson.PersonId;
                SearchParameters.Add("Member: " + parameter.SelectedPerson.GivenName);
            }
            else
            {
                PersonId = null;
                SearchParameters.Add("Member: All");
            }
            // When no type is chosen, ClaimTypeCode keeps its earlier value, which is null on a
            // new instance.
            if (parameter.SelectedType != null)
            {
                SearchParameters.Add("Claim type: " + parameter.SelectedType.Name);
                ClaimTypeCode = parameter.SelectedType.Code;
            }
            else
            {
                SearchParameters.Add("Claim type: All");
            }
            Console.WriteLine("PersonId" + PersonId);
        }

        public override async Task Initialize()
        {
            // The first page is requested before the base initialization runs.
            await LoadClaims();
            await base.Initialize();
        }

        private async Task LoadClaims(bool refresh = false)
        {
            Console.WriteLine("LoadClaims");
            // Any load already in progress makes this call do nothing, so a scroll and a
            // pull-to-refresh cannot both fetch at once.
            if (IsBusy || IsLoadingNewPage || IsRefreshing)
                return;

            IsEmpty = false;
            Console.WriteLine(Claims.Count);

            // On page 1 for all members or a private person, old rows are removed before the new
            // ones come in.
            if (!PersonId.HasValue || IsPrivate)
            {
                if (Claims.Any() && _page == 1)
                    Claims.Clear();
            }

            // Saved so that a failed refresh can put paging back as it was.
            var previousPage = _page;
            var previousHasLoadedAllPages = HasLoadedAllPages;

            if (refresh)
            {
                IsRefreshing = true;

                // Refresh restarts from page 1 and allows paging again.
                HasLoadedAllPages = false;
                _page = 1;
                IsRefreshing = true;
            }
            else
            {
                if (HasLoadedAllPages)
                    return;

                // The first page uses the general busy flag, and later pages use IsLoadingNewPage.
                if (_page == 1)
                    IsBusy = true;
                else
                    IsLoadingNewPage = true;
            }
            Console.WriteLine(Claims.Count);
            Console.WriteLine((_page - 1) * _pageSize);
            // Stops when earlier pages came back short: with _page 3 and a page size of 20, 40
            // rows are expected; with only 30 it returns without a call. On page 1 the bound is 0,
            // so this never fires there.
            if (Claims.Count < (_page - 1) * _pageSize)
            {
                IsLoadingNewPage = false;
                return;
            }

            var claims = await GetClaims(refresh);
            
            // After a good refresh GetClaims leaves _page at 2, and the old rows are cleared so
            // the fresh first page replaces them.
            if (refresh)
            {
                // _page only moves past 1 when the call succeeded; otherwise keep the list and paging.
                if (_page > 1)
                {
                    Claims.Clear();
                }
                else
                {
                    // On a failed refresh GetClaims has already put _page back to 1; this restores
                    // the page from before, such as 4, along with the end-of-list flag.
                    _page = previousPage;
                    HasLoadedAllPages = previousHasLoadedAllPages;
                }
            }

            if (Claims.Count == 0)
            {
                // Waits 30 ms before adding rows to an empty list.
                await Task.Delay(30);
            }

            Claims.AddRange(claims);
            Console.WriteLine(Claims.Count);

            // The empty state appears only when no rows exist and AlertText is blank.
            IsEmpty = Claims.Count == 0 && string.IsNullOrWhiteSpace(AlertText);

            // All three flags are cleared here, so the guard at the top lets the next load
            // through.
            if (IsBusy)
                IsBusy = false;
            if (IsLoadingNewPage)
                IsLoadingNewPage = false;
            if (IsRefreshing)
                IsRefreshing = false;
        }

        /// <summary>
        /// Asks DataService for the page in _page and uses only the first item of the result from
        /// DataCall. It returns an empty list instead of null, so callers can always append.
        /// </summary>
        public async Task<IList<Claim>> GetClaims(bool refresh)
        {

            var searchParams = new ClaimSearchParams
            {
                claimTypeCode = ClaimTypeCode,
                pageNumber = _page++,
                pageSize = _pageSize,
                personId = PersonId,
                dateFrom = DateFrom,
                dateTo = DateTo
            };
            var claims = (await DataCall(c => DataService.GetClaims(searchParams, c, refresh))).Item1;
            if (claims == null)
            {
                // A null result means no page arrived, so the counter goes back and the same page
                // is asked for again next time.
                _page--;
            }
            else if (claims.Count < _pageSize)
                HasLoadedAllPages = true;

            return claims == null ? new List<Claim>() : claims;
        }


        /// <summary>
        /// A null claim is ignored. Otherwise it goes to ClaimViewModel paired with true.
        /// </summary>
        private async Task ViewClaim(Claim claim)
        {
            if (claim != null)
                await _navigationService.Navigate<ClaimViewModel, (Claim, bool)>((claim, true));
        }
    }
}
