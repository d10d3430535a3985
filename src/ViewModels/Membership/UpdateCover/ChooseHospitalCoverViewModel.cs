/*
 * Drives the hospital-cover step of a cover change. Prepare receives a ChangeCoverRequestHelper,
 * and Initialize loads the eligible hospital product groups and the help text, then preselects a
 * group from either the code already chosen or the member's current product. The helper is state
 * shared between screens: this view model writes the loaded groups, the current product details
 * and the selected hospital code into it. Selection happens in two parts: SelectCoverCommand
 * records only the group id, while ShouldShowHospitalWarning stores the hospital code when no
 * warning is needed. NextCommand then moves on to extras or to review, depending on the cover
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Extensions;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.ChangeCover;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership.UpdateCover
{
    public class ChooseHospitalCoverViewModel : BaseViewModel<ChangeCoverRequestHelper>, ICoverCard
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Set by Prepare before Initialize runs; every later step reads and writes through it, so
        /// it must not be null by then.
        /// </summary>
        private ChangeCoverRequestHelper _changeCoverRequestHelper;
        private string _currentHospitalName;
        private IList<HospitalProductGroup> _hospitalGroups;
        private bool _isIncludeExpanded;
        private bool _isRestrictedExpanded;
        private bool _isExcludedExpanded;
        private TextContent _hospitalCoverHelpContent;
        /// <summary>
        /// Holds a HospitalProductGroup GroupId, not a hospital code; see Initialize and
        /// SelectCover.
        /// </summary>
        private string _selectedCoverId;
        private string _hospitalCoverIncludeCategoriesDivHeight;
        private string _hospitalCoverExcludeCategoriesDivHeight;
        private string _hospitalCoverRestrictedCategoriesDivHeight;

        public override string Title => Resources.UpdateYourCover;
        public override string Subtitle => Resources.ChooseHospitalCover;
        public override bool CanAccess => false;
        public ChangeCoverRequestHelper ChangeCoverRequestHelper
        {
            get => _changeCoverRequestHelper;
            set
            {
                if (Equals(_changeCoverRequestHelper, value)) return;
                _changeCoverRequestHelper = value;
                RaisePropertyChanged(() => ChangeCoverRequestHelper);
            }
        }

        public string CurrentHospitalName
        {
            get => _currentHospitalName;
            set
            {
                if (string.Equals(_currentHospitalName, value, StringComparison.Ordinal)) return;
                _currentHospitalName = value;
                RaisePropertyChanged(() => CurrentHospitalName);
            }
        }
        /// <summary>
        /// Expression-bodied, so each read builds a new command instance; the same holds for the
        /// other commands below.
        /// </summary>
        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        public IList<HospitalProductGroup> HospitalGroups
        {
            get => _hospitalGroups;
            set
            {
                if (Equals(_hospitalGroups, value)) return;
                _hospitalGroups = value;
                RaisePropertyChanged(() => HospitalGroups);
            }
        }
        public bool IsIncludeExpanded
        {
            get => _isIncludeExpanded;
            set
            {
                if (_isIncludeExpanded == value) return;
                _isIncludeExpanded = value;
                RaisePropertyChanged(() => IsIncludeExpanded);
            }
        }

        public bool IsRestrictedExpanded
        {
            get => _isRestrictedExpanded;
            set
            {
                if (_isRestrictedExpanded == value) return;
                _isRestrictedExpanded = value;
                RaisePropertyChanged(() => IsRestrictedExpanded);
            }
        }
        public bool IsExcludedExpanded
        {
            get => _isExcludedExpanded;
            set
            {
                if (_isExcludedExpanded == value) return;
                _isExcludedExpanded = value;
                RaisePropertyChanged(() => IsExcludedExpanded);
            }
        }

        public IMvxAsyncCommand<string> SelectCoverCommand => new MvxAsyncCommand<string>(SelectCover);
        /// <summary>
        /// The tuple pairs a category label, matched against the Included, Restricted or Excluded
        /// resource text, with the new expanded state.
        /// </summary>
        public IMvxAsyncCommand<(string categoryType, bool isExpanded)> ToggleExpandCommand => new MvxAsyncCommand<(string categoryType, bool isExpanded)>(ToggleExpand);
        public IMvxAsyncCommand<string> OpenProductPDFCommand => new MvxAsyncCommand<string>(OpenProductPDF);

        public TextContent HospitalCoverHelpContent
        {
            get => _hospitalCoverHelpContent;
            private set
            {
                if (Equals(_hospitalCoverHelpContent, value)) return;
                _hospitalCoverHelpContent = value;
                RaisePropertyChanged(() => HospitalCoverHelpContent);
            }
        }

        public string SelectedCoverId
        {
            get => _selectedCoverId;
            set
            {
                if (string.Equals(_selectedCoverId, value, StringComparison.Ordinal)) return;
                _selectedCoverId = value;
                RaisePropertyChanged(() => SelectedCoverId);
            }
        }
        public string HospitalCoverIncludeCategoriesDivHeight
        {
            get => _hospitalCoverIncludeCategoriesDivHeight;
            set
            {
                if (string.Equals(_hospitalCoverIncludeCategoriesDivHeight, value, StringComparison.Ordinal)) return;
                _hospitalCoverIncludeCategoriesDivHeight = value;
                RaisePropertyChanged(() => HospitalCoverIncludeCategoriesDivHeight);
            }
        }

        public string HospitalCoverExcludeCategoriesDivHeight
        {
            get => _hospitalCoverExcludeCategoriesDivHeight;
            set
            {
                if (string.Equals(_hospitalCoverExcludeCategoriesDivHeight, value, StringComparison.Ordinal)) return;
                _hospitalCoverExcludeCategoriesDivHeight = value;
                RaisePropertyChanged(() => HospitalCoverExcludeCategoriesDivHeight);
            }
        }

        public string HospitalCoverRestrictedCategoriesDivHeight
        {
            get => _hospitalCoverRestrictedCategoriesDivHeight;
            set
            {
                if (string.Equals(_hospitalCoverRestrictedCategoriesDivHeight, value, StringComparison.Ordinal)) return;
                _hospitalCoverRestrictedCategoriesDivHeight = value;
                RaisePropertyChanged(() => HospitalCoverRestrictedCategoriesDivHeight);
            }
        }

        public ChooseHospitalCoverViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // IsBusy is raised here but cleared inside LoadData after its delay, so the
            // help-content call below runs while the view is no longer busy.
            IsBusy = true;
            // LoadData must finish first, because every line below reads HospitalGroups and
            // assumes it is filled.
            await DataCall(LoadData);
            var hospitalCoverHelpContent = await DataCall(ct => DataService.GetAppContent(ContentType.ChangeCoverHospitalInfo, ct));
            HospitalCoverHelpContent = hospitalCoverHelpContent;
            // Puts the loaded groups on the shared helper so later screens can reach them.
            ChangeCoverRequestHelper.HospitalProductGroups = HospitalGroups;
            // Starts from the name already on the helper; it is replaced below when nothing is
            // selected yet and a current product is found.
            CurrentHospitalName = ChangeCoverRequestHelper.CurrentHospitalProductName;

            // No code selected means a first visit, so the member's current product is preselected
            // if any product is flagged IsCurrent; otherwise the earlier selection is kept.
            if (ChangeCoverRequestHelper.SelectedHospitalCode == null)
            {
                if (HospitalGroups.SelectMany(p => p.Products).Any(pr => pr.IsCurrent))
                {
                    var currentHospitalProduct = HospitalGroups.SelectMany(p => p.Products).FirstOrDefault(pr => pr.IsCurrent);
                    CurrentHospitalName = currentHospitalProduct.Name;
                    // A current product that is not IsReal flags the current code as not
                    // available, which later makes ShouldShowHospitalWarning return true when a
                    // different code is picked.
                    if (!currentHospitalProduct.IsReal)
                    {
                        ChangeCoverRequestHelper.CurrentHospitalCodeNotAvailable = true;
                    }
                    ChangeCoverRequestHelper.CurrentHospitalCode = currentHospitalProduct.HospitalCode;
                    ChangeCoverRequestHelper.CurrentHospitalProductName = currentHospitalProduct.Name;
                    // The current product becomes the default selection, so Next can proceed
                    // without a tap.
                    ChangeCoverRequestHelper.SelectedHospitalCode = currentHospitalProduct.HospitalCode;
                    SelectedCoverId = HospitalGroups.Where(hospitalGroup => hospitalGroup.Products.Any(p => p.IsCurrent)).First().GroupId;
                }
            }
            else
            {
                // First throws InvalidOperationException if no loaded group contains the stored
                // code.
                SelectedCoverId = HospitalGroups.Where(hospitalGroup => hospitalGroup.Products.Any(p => p.HospitalCode == ChangeCoverRequestHelper.SelectedHospitalCode)).First().GroupId;
            }
        }
        public override void Prepare(ChangeCoverRequestHelper parameter)
        {
            ChangeCoverRequestHelper = parameter;
        }
        private async Task LoadData(CancellationToken cancellationToken)
        {

            // Copies the chosen change-cover type into the eligibility request before sending it,
            // so the returned groups match that type.
            ChangeCoverRequestHelper.EligibleHospitalProductRequest.CoverType = ChangeCoverRequestHelper.SelectedChangeCoverType;
            var hospitalGroupResponse = await DataCall(ct => DataService.GetEligibleHospitalProductGroups(ChangeCoverRequestHelper.EligibleHospitalProductRequest, ct));
            HospitalGroups = hospitalGroupResponse;
            // Keeps the busy state for another 500 ms after the data arrives before clearing it.
            await Task.Delay(500);
            IsBusy = false;
        }

        private async Task Next()
        {
            // Without a hospital code, the error text is shown and the view stays on this screen.
            if (ChangeCoverRequestHelper.SelectedHospitalCode == null)
            {
                ErrorText = Resources.ChangeCoverNoHospitalSelectedErrorMessage;
                return;
            }

            if (ChangeCoverRequestHelper.SelectedHospitalCode != null)
            {
                // Clears any earlier error before navigating.
                ErrorText = "";

                // Combined cover goes on to the extras choice and any other type goes straight to
                // review; both receive the same helper.
                if (ChangeCoverRequestHelper.SelectedChangeCoverType == ChangeCoverType.Combined)
                {
                    await _navigationService.Navigate<ChooseExtrasCoverViewModel, ChangeCoverRequestHelper>(ChangeCoverRequestHelper);
                }
                else
                {
                    await _navigationService.Navigate<UpdateCoverReviewViewModel, ChangeCoverRequestHelper>(ChangeCoverRequestHelper);
                }
            }
        }

        /// <summary>
        /// Only the group id changes, which marks the chosen group; the helper's hospital code is
        /// set separately by ShouldShowHospitalWarning.
        /// </summary>
        private async Task SelectCover(string CoverId)
        {
            SelectedCoverId = CoverId;
            await Task.CompletedTask;
        }

        private async Task ToggleExpand((string categoryType, bool isExpanded) value)
        {
            // Comparisons are against localized resource strings, so callers must pass the same
            // text; an unmatched label changes nothing.
            if (value.categoryType == Resources.Included)
            {
                IsIncludeExpanded = value.isExpanded;
            }
            else if (value.categoryType == Resources.Restricted)
            {
                IsRestrictedExpanded = value.isExpanded;

            }
            else if (value.categoryType == Resources.Excluded)
            {
                IsExcludedExpanded = value.isExpanded;
            }
            await Task.CompletedTask;
        }

        private async Task OpenProductPDF(string link)
        {
            await OpenUrl(link);
        }

        /// <summary>
        /// Returning true asks the caller to warn and leaves the stored selection unchanged; only a
        /// false result saves newSelectedHospitalCode to the helper.
        /// </summary>
        public bool ShouldShowHospitalWarning(string newSelectedHospitalCode)
        {
            // This test checks the code already held in the helper, not the new one. For example,
            // if the stored code sits in a group marked IsClosed, the result is true whatever code
            // is passed in.
            if (_hospitalGroups.Where(hospitalGroup => hospitalGroup.IsClosed).ToList().SelectMany(closedGroup => closedGroup.Products).Any(p => p.HospitalCode == ChangeCoverRequestHelper.SelectedHospitalCode))
            {
                return true;
            }

            // True only when the member has a current code, the new code differs from it ignoring
            // case, and Initialize flagged the current code as not available;
            // newSelectedHospitalCode must not be null here, since Equals is called on it.
            if (!string.IsNullOrWhiteSpace(ChangeCoverRequestHelper.CurrentHospitalCode) && 
                !newSelectedHospitalCode.Equals(ChangeCoverRequestHelper.CurrentHospitalCode, StringComparison.InvariantCultureIgnoreCase) && 
                ChangeCoverRequestHelper.CurrentHospitalCodeNotAvailable)
            {
                return true;
            }

            ChangeCoverRequestHelper.SelectedHospitalCode = newSelectedHospitalCode;

            return false;
        }
    }
}
