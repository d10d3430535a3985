/*
 * Lets the user type a cover search, offers matching keyword hints as they type, and closes with a
 * CoverSearchResult for the chosen text. Initialize loads the search terms once and flattens them
 * into a distinct Hints list. Each change to SearchText refills SearchHints with the hints that
 * start with the typed text. Either command then builds the result from the loaded terms and
 * closes the screen with it.
 */
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Fusion.MobileHealthFund.Core.Services;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Helpers;
using System.Collections.Specialized;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    public class CoverSearchViewModel : BaseViewModel<string, CoverSearchResult>
    {
        readonly IMvxNavigationService _navigationService;
        readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Set in Initialize and stays null if the data call returns nothing; GetSearchResult then
        /// returns null terms.
        /// </summary>
        IList<SearchTerm> _searchTerms;

        public CoverSearchViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.SearchYourCover;

        public override string ScreenName => "search_your_cover";

        string searchText = "";
        public string SearchText
        {
            get => searchText;
            set
            {
                if (string.Equals(searchText, value, StringComparison.Ordinal)) return;
                searchText = value;
                // Hints are refilled before the SearchText notification is raised.
                OnSearchTextChanged();
                RaisePropertyChanged(() => SearchText);
            }
        }

        IList<string> hints;
        public IList<string> Hints
        {
            get => hints;
            set
            {
                if (Equals(hints, value)) return;
                hints = value;
                RaisePropertyChanged(() => Hints);
            }
        }

        ObservableRangeCollection<string> searchHints = new ObservableRangeCollection<string>();
        public ObservableRangeCollection<string> SearchHints
        {
            get => searchHints;
            set
            {
                if (Equals(searchHints, value)) return;
                searchHints = value;
                RaisePropertyChanged(() => SearchHints);
            }
        }

        /// <summary>
        /// SearchCommand passes null, so the current SearchText is searched; SearchHintCommand
        /// passes the tapped hint. The third argument allows concurrent runs.
        /// </summary>
        public IMvxAsyncCommand SearchCommand => new MvxAsyncCommand(() => Search(null), null, true);

        public IMvxAsyncCommand<string> SearchHintCommand => new MvxAsyncCommand<string>(Search, null, true);

        public override async Task Initialize()
        {
            await base.Initialize();

            // The loaded terms are also kept whole, because GetSearchResult needs the grouping and
            // not just the flat keyword list.
            var data = await DataCall(DataService.GetSearchTerms);

            _searchTerms = data;
            if (_searchTerms != null)
            {
                // Every keyword of every term group is pooled and duplicates removed, so a keyword
                // shared by two groups appears once.
                Hints = _searchTerms.SelectMany(s => s.Terms).Distinct().ToList();
            }
        }

        /// <summary>
        /// MvvmCross calls Prepare before Initialize, and Hints is still null at this point, so the
        /// starting text yields no hints.
        /// </summary>
        public override void Prepare(string parameter)
        {
            SearchText = parameter;
        }

        private async Task Search(string text)
        {
            var result = GetSearchResult(text);

            await Close(result);
        }


        /// <summary>
        /// Null text falls back to SearchText. Keyword matching uses plain Equals, so it is exact
        /// and case-sensitive: "Dental" matches groups listing "Dental" but not "dental". If no
        /// group matches, the list is empty; if terms never loaded, it is null.
        /// </summary>
        public CoverSearchResult GetSearchResult(string text)
        {
            if (text == null)
                text = SearchText;

            var result = new CoverSearchResult
            {
                Keyword = text,
                SeachTerms = _searchTerms
                    ?.Where(s => s.Terms.Any(t => t.Equals(text)))
                    .ToList()
            };

            return result;
        }

        /// <summary>
        /// Old hints are always cleared, so blank or whitespace input leaves the hint list empty.
        /// </summary>
        private void OnSearchTextChanged()
        {
            SearchHints.Clear();

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                GetRelatedKeywords(SearchText);
            }
        }

        /// <summary>
        /// Prefix matching ignores case. With hints "Dental", "Dentures" and "Optical", typing
        /// "den" adds Dental and Dentures in their Hints order. If Hints is null, nothing is added.
        /// </summary>
        private async Task GetRelatedKeywords(string searchText)
        {
            if (Hints != null)
            {
                SearchHints.AddRange(Hints
                    .Where(h => h.StartsWith(searchText, StringComparison.InvariantCultureIgnoreCase)),
                    NotifyCollectionChangedAction.Add);

            }
        }
    }
}
