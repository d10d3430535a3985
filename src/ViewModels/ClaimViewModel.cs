/*
 * Holds the claim shown on a claim detail screen and whether the user came from search, taking
 * both from the navigation parameter in Prepare and raising change notifications so bound views
 * update.
 */
using MvvmCross.Navigation;
using System;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    public class ClaimViewModel : BaseViewModel<(Claim Claim, bool FromSearch)>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        public ClaimViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;

        }
        public override string Title => Resources.Claim;
        public override string ScreenName => "claim_detail";
        /// <summary>
        /// A search entry (FromSearch true) labels the back button with BackToHistory; any other
        /// entry labels it with BackToDashboard.
        /// </summary>
        public override string BackButtonText => FromSearch ? Resources.BackToHistory : Resources.BackToDashboard;

        private Claim _claim;
        public Claim Claim
        {
            get => _claim;
            set
            {
                // Assigning an equal claim raises no notification.
                if (object.Equals(_claim, value)) return;
                _claim = value;
                RaisePropertyChanged(() => Claim);
            }
        }

        private bool _fromSearch;
        public bool FromSearch
        {
            get => _fromSearch;
            private set
            {
                if (_fromSearch == value) return;
                _fromSearch = value;
                // BackButtonText has no setter and is computed from FromSearch, so its change must
                // be announced here or the label would stay stale.
                RaisePropertyChanged(() => BackButtonText);
                RaisePropertyChanged(() => FromSearch);
            }
        }
        /// <summary>
        /// Goes through the property setters rather than the fields so that bindings are notified
        /// of both values.
        /// </summary>
        public override void Prepare((Claim Claim, bool FromSearch) parameter)
        {
            Claim = parameter.Claim;
            FromSearch = parameter.FromSearch;
        }
    }
}
