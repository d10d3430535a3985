/*
 * Drives the claims search form. Initialize fetches the membership and the claim types through
 * DataCall, exposes the covered people and preselects the first claim type. The bound selections
 * and custom dates are held on this instance, and SearchCommand checks the custom date range
 * before navigating. The results screen receives this view model itself as its parameter, so the
 * criteria reach it as this object's current state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    /// <summary>
    /// Search form for the claims history. It loads the covered people and claim types, validates
    /// the chosen service dates, and hands itself to the results screen.
    /// </summary>
    public class ClaimSearchViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        private IList<Person> _people;
        private IList<ClaimType> _claimTypes;
        private Person _selectedPerson;
        private ClaimType _selectedType;
        private DateSearchType _claimDateSearchType;
        private System.DateTime? _customServiceFromDate, _customServiceToDate;

        public ClaimSearchViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string ScreenName => "claims_search";

        public IList<Person> People
        {
            get => _people;
            private set => SetProperty(ref _people, value);
        }

        public IList<ClaimType> ClaimTypes
        {
            get => _claimTypes;
            private set => SetProperty(ref _claimTypes, value);
        }

        public Person SelectedPerson
        {
            get => _selectedPerson;
            set => SetProperty(ref _selectedPerson, value);
        }

        public ClaimType SelectedType
        {
            get => _selectedType;
            set => SetProperty(ref _selectedType, value);
        }

        public DateSearchType ClaimDateSearchType
        {
            get => _claimDateSearchType;
            set => SetProperty(ref _claimDateSearchType, value);
        }

        public System.DateTime? CustomServiceFromDate
        {
            get => _customServiceFromDate;
            set => SetProperty(ref _customServiceFromDate, value);
        }

        public System.DateTime? CustomServiceToDate
        {
            get => _customServiceToDate;
            set => SetProperty(ref _customServiceToDate, value);
        }

        /// <summary>
        /// A new command is built on each read of this property, and the third argument lets a
        /// search start while another one is still running.
        /// </summary>
        public IMvxAsyncCommand SearchCommand => new MvxAsyncCommand(Search, null, true);

        public override async Task Initialize()
        {
            await base.Initialize();
            var membership = await DataCall(DataService.GetMembership);
            // A null membership leaves People null rather than an empty list.
            People = membership?.CoveredPeople;
            ClaimTypes = await DataCall(DataService.GetClaimTypes);
            // Defaults to the first claim type; an empty or null list leaves no selection.
            SelectedType = ClaimTypes?.FirstOrDefault();
        }

        private async Task Search()
        {
            // Clearing first removes a message left over from an earlier failed search.
            ErrorText = string.Empty;
            // Only a Custom search with both dates set is checked, and equal dates pass: a to-date
            // one day before the from-date stops here, while a missing date skips the check and
            // goes on to navigation.
            if (ClaimDateSearchType == DateSearchType.Custom && CustomServiceFromDate != null && CustomServiceToDate != null
                && CustomServiceToDate.Value < CustomServiceFromDate.Value)
            {
                ErrorText = Resources.IncorrectDateRangeMessage;
                return;
            }
            // The results view model gets a reference to this instance, not a separate set of
            // criteria.
            await _navigationService.Navigate<ClaimSearchResultsViewModel, ClaimSearchViewModel>(this);
        }
    }
}
