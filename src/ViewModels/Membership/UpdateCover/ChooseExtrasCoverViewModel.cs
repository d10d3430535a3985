/*
 * Drives one step of a cover change flow, choosing extras cover. Prepare receives a
 * ChangeCoverRequestHelper that is shared across the flow. Initialize then loads the extras
 * products eligible for the helper's selected hospital code, along with help text. The chosen
 * extras code is kept in two places, SelectedCoverId for binding and SelectedExtrasCode on the
 * helper, and SelectCover writes both. Next refuses to continue without a selection, records
 * whether the member is moving off a current product that is not real, and then navigates to the
 * review step with the same helper instance.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.ChangeCover;
using MvvmCross.Navigation;
using Fusion.MobileHealthFund.Core.Services;
using System.Linq;
using System.Collections.Generic;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership.UpdateCover
{
    public class ChooseExtrasCoverViewModel : BaseViewModel<ChangeCoverRequestHelper>, ICoverCard
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        public override string Title { get => Resources.UpdateYourCover; }
        public override string Subtitle { get => Resources.ChooseExtrasCover; }
        public override bool CanAccess => false;

        /// <summary>
        /// Each read of this and the other command properties builds a new command object that
        /// wraps the named method.
        /// </summary>
        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        IList<ExtrasProduct> _extrasProducts;
        public IList<ExtrasProduct> ExtrasProducts
        {
            get => _extrasProducts;
            set
            {
                if (Equals(_extrasProducts, value))
                    return;
                
                _extrasProducts = value;

                RaisePropertyChanged(() => ExtrasProducts);
            }
        }

        string _currentExtrasProductName;
        public string CurrentExtrasProductName
        {
            get => _currentExtrasProductName;
            set
            {
                if (string.Equals(_currentExtrasProductName, value, StringComparison.Ordinal))
                    return;
                _currentExtrasProductName = value;

                RaisePropertyChanged(() => CurrentExtrasProductName);
            }
        }


        /// <summary>
        /// The three expand flags start collapsed and change only through ToggleExpand, one flag
        /// per section.
        /// </summary>
        bool _isIncludeExpanded = false;
        public bool IsIncludeExpanded
        {
            get => _isIncludeExpanded;
            set
            {
                if (_isIncludeExpanded == value)
                    return;

                _isIncludeExpanded = value;
                RaisePropertyChanged(() => IsIncludeExpanded);
            }
        }
        bool _isRestrictedExpanded = false;
        public bool IsRestrictedExpanded
        {
            get => _isRestrictedExpanded;
            set
            {
                if (_isRestrictedExpanded == value)
                    return;

                _isRestrictedExpanded = value;
                RaisePropertyChanged(() => IsRestrictedExpanded);
            }
        }
        bool _isExcludedExpanded = false;
        public bool IsExcludedExpanded
        {
            get => _isExcludedExpanded;
            set
            {
                if (_isExcludedExpanded == value)
                    return;

                _isExcludedExpanded = value;
                RaisePropertyChanged(() => IsExcludedExpanded);
            }
        }

        public IMvxAsyncCommand<string> SelectCoverCommand => new MvxAsyncCommand<string>(SelectCover);
        public IMvxAsyncCommand<(string, bool)> ToggleExpandCommand => new MvxAsyncCommand<(string, bool)>(ToggleExpand);
        public IMvxAsyncCommand<string> OpenProductPDFCommand => new MvxAsyncCommand<string>(OpenProductPDF);

        /// <summary>
        /// Holds the helper passed between steps; Initialize, LoadData, Next and
        /// UpdatingFromClosedExtrasProduct all read it, so it must be set by Prepare before they
        /// run.
        /// </summary>
        ChangeCoverRequestHelper _changeCoverRequestHelper;

        public ChangeCoverRequestHelper ChangeCoverRequestHelper
        {
            get => _changeCoverRequestHelper;
            set
            {
                if (Equals(_changeCoverRequestHelper, value))
                    return;
                _changeCoverRequestHelper = value;
                RaisePropertyChanged(() => ChangeCoverRequestHelper);
            }
        }

        string _selectedCoverId;

        public string SelectedCoverId
        {
            get => _selectedCoverId;
            set
            {
                if (string.Equals(_selectedCoverId, value, StringComparison.Ordinal))
                    return;
                _selectedCoverId = value;

                RaisePropertyChanged(() => SelectedCoverId);
            }
        }

        TextContent _extraCoverHelpContent;

        public TextContent ExtraCoverHelpContent
        {
            get => _extraCoverHelpContent;
            private set
            {
                if (Equals(_extraCoverHelpContent, value))
                    return;

                _extraCoverHelpContent = value;
                RaisePropertyChanged(() => ExtraCoverHelpContent);
            }
        }

        string _includedExtrasOptionsHeight;

        public string IncludedExtrasOptionsHeight
        {
            get => _includedExtrasOptionsHeight;
            set
            {
                if (string.Equals(_includedExtrasOptionsHeight, value, StringComparison.Ordinal))
                    return;
                _includedExtrasOptionsHeight = value;

                RaisePropertyChanged(() => IncludedExtrasOptionsHeight);
            }
        }

        /// <summary>
        /// Only the navigation and analytics services are taken from the constructor bundle; the
        /// other dependencies come through the base class.
        /// </summary>
        public ChooseExtrasCoverViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // IsBusy is cleared inside LoadData, not at the end of Initialize, so the busy state
            // ends before the help content request is made.
            IsBusy = true;

            await DataCall(LoadData);

            var textContent = await DataCall(
                ct => DataService.GetAppContent(ContentType.ChangeCoverExtrasInfo, ct));

            ExtraCoverHelpContent = textContent;

            // The loaded list is copied onto the helper so later steps in the flow see the same
            // products.
            ChangeCoverRequestHelper.ExtrasProducts = ExtrasProducts;
            CurrentExtrasProductName = ChangeCoverRequestHelper.CurrentExtrasProductName;

            // A selection is seeded only when the helper has none, so returning to this step keeps
            // the earlier choice. If no product has IsCurrent set, nothing is selected, and Next
            // shows the no-selection error until the user picks a product.
            if (ChangeCoverRequestHelper.SelectedExtrasCode == null)
            {
                if (ExtrasProducts.Any(pr => pr.IsCurrent))
                {
                    // FirstOrDefault cannot return null here because the Any check above has
                    // already found a current product.
                    var currentProduct = ExtrasProducts.FirstOrDefault(pr => pr.IsCurrent);

                    // A current product that is not real sets CurrentExtrasCodeNotAvailable, which
                    // UpdatingFromClosedExtrasProduct requires before it can return true.
                    if(!currentProduct.IsReal)
                        ChangeCoverRequestHelper.CurrentExtrasCodeNotAvailable = true;
                    
                    ChangeCoverRequestHelper.CurrentExtrasCode = currentProduct.ExtrasCode;
                    ChangeCoverRequestHelper.SelectedExtrasCode = currentProduct.ExtrasCode;
                    SelectedCoverId = ChangeCoverRequestHelper.SelectedExtrasCode;
                    CurrentExtrasProductName = currentProduct.Name;
                    ChangeCoverRequestHelper.CurrentExtrasProductName = currentProduct.Name;
                }
            }
            else
            {
                SelectedCoverId = ChangeCoverRequestHelper.SelectedExtrasCode;
            }
        }

        /// <summary>
        /// Stores the incoming helper; the setter skips change notification when the same object is
        /// passed again.
        /// </summary>
        public override void Prepare(ChangeCoverRequestHelper parameter)
        {
            ChangeCoverRequestHelper = parameter;
        }

        async Task LoadData(CancellationToken cancellationToken)
        {
            // Products are fetched for the hospital code already chosen in the helper, so the
            // extras list depends on that earlier selection.
            var products = await DataCall(
                ct => DataService.GetEligibleExtrasProducts(ChangeCoverRequestHelper.SelectedHospitalCode, ct));

            ExtrasProducts = products;

            // IsBusy is cleared only after a fixed 500 ms pause that follows the product load.
            await Task.Delay(500);

            IsBusy = false;
        }

        async Task Next()
        {
            //If no cover is selected we want to show no selection error
            if(ChangeCoverRequestHelper.SelectedExtrasCode == null)
            {
                ErrorText = Resources.ChangeCoverNoExtrasSelectedErrorMessage;
                return;
            }

            //If a cover is selected...
            if(ChangeCoverRequestHelper.SelectedExtrasCode != null)
            {
                ErrorText = ""; //Clear error message

                // The flag is recomputed on every Next, so changing the selection and pressing
                // Next again overwrites the earlier value on the helper.
                var updatingFromClosedExtrasProduct = UpdatingFromClosedExtrasProduct(ChangeCoverRequestHelper.SelectedExtrasCode);
                ChangeCoverRequestHelper.UpdatingFromClosedExtrasProduct = updatingFromClosedExtrasProduct;

                await _navigationService.Navigate<UpdateCoverReviewViewModel, ChangeCoverRequestHelper>(ChangeCoverRequestHelper);
            }
        }

        /// <summary>
        /// Returns true only when the current code is non-blank, differs from the new code ignoring
        /// case, and is marked not available. For example, with current "ABC" marked not available,
        /// a new code "abc" gives false and "XYZ" gives true. With a blank current code the result
        /// is always false. newSelectedExtrasCode must not be null, and Next ensures this.
        /// </summary>
        public bool UpdatingFromClosedExtrasProduct (string newSelectedExtrasCode)
        {
            var currentExtrasCodeIsNotEmpty = !string.IsNullOrWhiteSpace(ChangeCoverRequestHelper.CurrentExtrasCode);
            var currentExtrasCodeDoesNotEqualNewExtrasCode = !newSelectedExtrasCode.Equals(ChangeCoverRequestHelper.CurrentExtrasCode, StringComparison.InvariantCultureIgnoreCase);

            if(currentExtrasCodeIsNotEmpty && currentExtrasCodeDoesNotEqualNewExtrasCode && ChangeCoverRequestHelper.CurrentExtrasCodeNotAvailable)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates both the bound id and the helper's code; Next checks only the helper copy, so
        /// setting SelectedCoverId alone would still trigger the no-selection error.
        /// </summary>
        async Task SelectCover(string CoverId)
        {
            SelectedCoverId = CoverId;
            ChangeCoverRequestHelper.SelectedExtrasCode = CoverId;
            await Task.CompletedTask;
        }

        /// <summary>
        /// The section name is compared with the localized Included, Restricted and Excluded
        /// resource strings using ordinal equality. A name that matches none of them changes no
        /// flag.
        /// </summary>
        async Task ToggleExpand((string section,bool isExpanded) value)
        {
            if(value.section == Resources.Included)
            {
                IsIncludeExpanded = value.isExpanded;
            }else if (value.section == Resources.Restricted)
            {
                IsRestrictedExpanded = value.isExpanded;
            }else if (value.section == Resources.Excluded)
            {
                IsExcludedExpanded = value.isExpanded;
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Passes the link unchanged to the base OpenUrl.
        /// </summary>
        async Task OpenProductPDF(string link)
        {
            await OpenUrl(link);
        }
    }
}
