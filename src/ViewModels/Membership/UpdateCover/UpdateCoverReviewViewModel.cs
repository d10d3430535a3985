/*
 * View model for reviewing a change of health cover. Prepare receives a ChangeCoverRequestHelper,
 * and Initialize uses its selected hospital and extras codes to request a product quote. The quote
 * fills the display strings: product names, subtitles, effective date, premium texts and a
 * legacy-cover warning. Initialize then loads the review info content. Once the declaration is
 * accepted, Next submits the plan update using the quote's effective date and rate code, then
 * fills the success, delay, arrears and date fields. BackToPolicyDetail carries a success-banner
 * flag back to PolicyViewModel.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.ChangeCover;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership.UpdateCover
{
    /// <summary>
    /// The generic argument is the navigation parameter type, so the helper passed when navigating
    /// here arrives through Prepare.
    /// </summary>
    public class UpdateCoverReviewViewModel : BaseViewModel<ChangeCoverRequestHelper>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Set only in Prepare and dereferenced without null checks in LoadData, Next and
        /// SetLegacyCoverWarningText; SetLegacyCoverWarningText also writes ExistingInactiveProduct
        /// back into it.
        /// </summary>
        public ChangeCoverRequestHelper ChangeCoverRequestHelper;
        public override string Title => Resources.UpdateYourCover;
        public override string Subtitle => Resources.ReviewYourCoverUpdates;
        public override bool CanAccess => false;

        /// <summary>
        /// Every bindable property below follows one pattern: the setter returns early when the
        /// value is unchanged, so a change notification is raised only on a real change.
        /// </summary>
        private string _selectedHospitalCoverName;
        public string SelectedHospitalCoverName
        {
            get => _selectedHospitalCoverName;
            set
            {
                if (_selectedHospitalCoverName == value) return;
                _selectedHospitalCoverName = value;
                RaisePropertyChanged(() => SelectedHospitalCoverName);
            }
        }

        private string _selectedExtrasCoverName;
        public string SelectedExtrasCoverName
        {
            get => _selectedExtrasCoverName;
            set
            {
                if (_selectedExtrasCoverName == value) return;
                _selectedExtrasCoverName = value;
                RaisePropertyChanged(() => SelectedExtrasCoverName);
            }
        }

        private string _hospitalCoverNameSubTitle;
        public string HospitalCoverNameSubTitle
        {
            get => _hospitalCoverNameSubTitle;
            set
            {
                if (_hospitalCoverNameSubTitle == value) return;
                _hospitalCoverNameSubTitle = value;
                RaisePropertyChanged(() => HospitalCoverNameSubTitle);
            }
        }

        private string _extrasCoverNameSubTitle;
        public string ExtrasCoverNameSubTitle
        {
            get => _extrasCoverNameSubTitle;
            set
            {
                if (_extrasCoverNameSubTitle == value) return;
                _extrasCoverNameSubTitle = value;
                RaisePropertyChanged(() => ExtrasCoverNameSubTitle);
            }
        }

        private string _effectiveDate;
        public string EffectiveDate
        {
            get => _effectiveDate;
            set
            {
                if (_effectiveDate == value) return;
                _effectiveDate = value;
                RaisePropertyChanged(() => EffectiveDate);
            }
        }

        private string _newPremiumText;
        public string NewPremiumText
        {
            get => _newPremiumText;
            set
            {
                if (_newPremiumText == value) return;
                _newPremiumText = value;
                RaisePropertyChanged(() => NewPremiumText);
            }
        }

        private string _currentPremiumText;
        public string CurrentPremiumText
        {
            get => _currentPremiumText;
            set
            {
                if (_currentPremiumText == value) return;
                _currentPremiumText = value;
                RaisePropertyChanged(() => CurrentPremiumText);
            }
        }

        /// <summary>
        /// Filled from the quote's Webpage in LoadData and opened by OpenProductPDF; it stays null
        /// until the quote has loaded.
        /// </summary>
        private string _productWebpage;
        
        public string ProductWebpage
        {
            get => _productWebpage;
            private set
            {
                if (_productWebpage == value) return;
                _productWebpage = value;
                RaisePropertyChanged(() => ProductWebpage);
            }
        }
        
        /// <summary>
        /// Holds the quote's HealthRateCode so Next can send the same rate that was shown to the
        /// member.
        /// </summary>
        private string _productRateCode;
        private string ProductRateCode
        {
            get => _productRateCode;
            set
            {
                if (_productRateCode == value) return;
                _productRateCode = value;
                RaisePropertyChanged(() => ProductRateCode);
            }
        }

        private string _arrearText;
        public string ArrearText
        {
            get => _arrearText;
            set
            {
                if (_arrearText == value) return;
                _arrearText = value;
                RaisePropertyChanged(() => ArrearText);
            }
        }

        /// <summary>
        /// Holds the arrears amount from the most recent successful update that returned one;
        /// otherwise it keeps its default of 0.
        /// </summary>
        public double IsArrearAmount;
        
        /// <summary>
        /// These are expression-bodied, so each read of a command property builds a new command
        /// instance around the same method.
        /// </summary>
        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);
        public IMvxAsyncCommand BackToPolicyDetailCommand => new MvxAsyncCommand(BackToPolicyDetail);
        public IMvxAsyncCommand OpenProductPDFCommand => new MvxAsyncCommand(OpenProductPDF);

        /// <summary>
        /// Bound to the declaration; Next refuses to submit and sets ErrorText while this is false.
        /// </summary>
        private bool _hasAccepted;
        public bool HasAccepted
        {
            get => _hasAccepted;
            set
            {
                if (_hasAccepted == value) return;
                _hasAccepted = value;
                RaisePropertyChanged(() => HasAccepted);
            }
        }

        private bool _successUpdated;
        public bool SuccessUpdated
        {
            get => _successUpdated;
            set
            {
                if (_successUpdated == value) return;
                _successUpdated = value;
                RaisePropertyChanged(() => SuccessUpdated);
            }
        }

        /// <summary>
        /// Set to true only when the update is accepted but delayed; nothing in this class sets it
        /// back to false.
        /// </summary>
        private bool _successAndDelayed;
        public bool SuccessAndDelayed
        {
            get => _successAndDelayed;
            set
            {
                if (_successAndDelayed == value) return;
                _successAndDelayed = value;
                RaisePropertyChanged(() => SuccessAndDelayed);
            }
        }

        private string _successTitle;
        public string SuccessTitle
        {
            get => _successTitle;
            set
            {
                if (_successTitle == value) return;
                _successTitle = value;
                RaisePropertyChanged(() => SuccessTitle);
            }
        }

        private string _successSubTitle;
        public string SuccessSubTitle
        {
            get => _successSubTitle;
            set
            {
                if (_successSubTitle == value) return;
                _successSubTitle = value;
                RaisePropertyChanged(() => SuccessSubTitle);
            }
        }

        private string _paidToDate;
        public string PaidToDate
        {
            get => _paidToDate;
            set
            {
                if (_paidToDate == value) return;
                _paidToDate = value;
                RaisePropertyChanged(() => PaidToDate);
            }
        }

        private string _nextContribution;
        public string NextContribution
        {
            get => _nextContribution;
            set
            {
                if (_nextContribution == value) return;
                _nextContribution = value;
                RaisePropertyChanged(() => NextContribution);
            }
        }
        
        private string _newProductFullName;
        public string NewProductFullName
        {
            get => _newProductFullName;
            set
            {
                if (_newProductFullName == value) return;
                _newProductFullName = value;
                RaisePropertyChanged(()=> NewProductFullName);
            }
        }
        
        private string _currentProductFullName;
        public string CurrentProductFullName
        {
            get => _currentProductFullName;
            set
            {
                if (_currentProductFullName == value) return;
                _currentProductFullName = value;
                RaisePropertyChanged(()=> CurrentProductFullName);
            }
        }

        private string _legacyCoverWarningText;

        public string LegacyCoverWarningText
        {
            get => _legacyCoverWarningText;
            set
            {
                if (_legacyCoverWarningText == value) return;
                _legacyCoverWarningText = value;
                RaisePropertyChanged(() => LegacyCoverWarningText);
            }
        }

        private string _reviewInfoMessage;

        public string ReviewInfoMessage
        {
            get => _reviewInfoMessage;
            set
            {
                if (_reviewInfoMessage == value) return;
                _reviewInfoMessage = value;
                RaisePropertyChanged(() => ReviewInfoMessage);
            }
        }

        private TextContent _changeCoverReviewContent;

        public TextContent ChangeCoverReviewContent
        {
            get => _changeCoverReviewContent;
            private set
            {
                if (Equals(_changeCoverReviewContent, value)) return;
                _changeCoverReviewContent = value;
                RaisePropertyChanged(() => ChangeCoverReviewContent);
            }
        }
        
        /// <summary>
        /// True only after an immediate (not delayed) successful update; BackToPolicyDetail passes
        /// it to PolicyViewModel.
        /// </summary>
        private bool ShouldShowSuccessBannerInPolicyPage;

        /// <summary>
        /// Filled by LoadData; Next submits nothing while it is null.
        /// </summary>
        private HealthProductQuote healthProductQuote;
        
        public UpdateCoverReviewViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        /// <summary>
        /// Runs base initialization first, then the quote load, then the info content, so the
        /// quote-derived fields are set before ReviewInfoMessage.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            await DataCall(LoadData);

            //GET CHANGE COVER REVIEW INFO CONTENT
            var contentResponse = await DataCall(async ct =>
                await DataService.GetAppContent(ContentType.ChangeCoverReviewInfo, ct));

            // ReviewInfoMessage copies the content's Text so the view can bind to a plain string.
            ChangeCoverReviewContent = contentResponse;
            ReviewInfoMessage = ChangeCoverReviewContent.Text;
        }

        /// <summary>
        /// Stores the helper without a null check; a null parameter would surface later as a
        /// NullReferenceException in LoadData.
        /// </summary>
        public override void Prepare(ChangeCoverRequestHelper parameter)
        {
            ChangeCoverRequestHelper = parameter;
        }


        private async Task LoadData(CancellationToken cancellationToken)
        {
            // When the helper has no EffectiveDate, the quote is requested for today's date.
            var request = new MemberProductQuoteRequest
            {
                ExtrasCode = ChangeCoverRequestHelper.SelectedExtrasCode,
                HospitalCode = ChangeCoverRequestHelper.SelectedHospitalCode,
                EffectiveDate = ChangeCoverRequestHelper.EffectiveDate ?? DateTime.Today,
                HasHadHospitalCoverSince = ChangeCoverRequestHelper.EligibleHospitalProductRequest.HasHadHospitalCoverSince
            };

            healthProductQuote = await DataCall(async ct => await DataService.GetMemberProductQuote(request, ct));
            NewProductFullName = healthProductQuote.NewProductFullName;
            CurrentProductFullName = healthProductQuote.CurrentProductFullName;

            // Called after CurrentProductFullName is assigned, because one warning branch formats
            // that name into the text.
            SetLegacyCoverWarningText(healthProductQuote.ExistingInactiveProductNames);

            SelectedHospitalCoverName = healthProductQuote.NewHospitalProduct;
            HospitalCoverNameSubTitle =
                healthProductQuote.GetHospitalUpdatedFromText();

            // A change that leaves no new hospital product, for example a move to extras only,
            // still produces an "updated from" subtitle; the name then shows "None" instead of an
            // empty string.
            if (string.IsNullOrEmpty(healthProductQuote.NewHospitalProduct) && !string.IsNullOrEmpty(HospitalCoverNameSubTitle))
            {
                SelectedHospitalCoverName = "None";
            }

            SelectedExtrasCoverName = healthProductQuote.NewExtrasProduct;
            ExtrasCoverNameSubTitle = healthProductQuote.GetExtrasUpdatedFromText();

            // Same rule for extras: no new extras product but a non-empty subtitle shows "None".
            if (string.IsNullOrEmpty(healthProductQuote.NewExtrasProduct) && !string.IsNullOrEmpty(ExtrasCoverNameSubTitle))
            {
                SelectedExtrasCoverName = "None";
            }

            ProductWebpage = healthProductQuote.Webpage;
            ProductRateCode = healthProductQuote.HealthRateCode;

            // Formatted as day/month/year, for example 05/03/2024.
            EffectiveDate = $"{healthProductQuote.EffectiveDate:dd/MM/yyyy}";

            // Both amounts are rounded to two decimals before comparing, so 120.004 and 120.001
            // both become "120.00" and count as unchanged.
            var newPremiumAmount = healthProductQuote.NewContributionAmount.ToString("0.00");
            var currentPremiumAmount = healthProductQuote.CurrentContributionAmount.ToString("0.00");

            // For an amount of 45.5 this gives "$45.50" followed by a space and the frequency's
            // description.
            NewPremiumText = $"${newPremiumAmount} {healthProductQuote.NewContributionFrequency.GetDescription()}";

            // Check for 0 -This will mean a new membership where the extras or hospital is new and current premium is zero
            if (healthProductQuote.CurrentContributionAmount != 0M)
            {
                // Equal formatted amounts show the no-update text. Otherwise the old amount and
                // frequency are shown. When the current amount is zero, CurrentPremiumText is left
                // unset.
                if (newPremiumAmount.Equals(currentPremiumAmount, StringComparison.InvariantCultureIgnoreCase))
                {
                    CurrentPremiumText = Resources.NoUpdateFromExistingCover;
                }
                else
                {
                    CurrentPremiumText =
                        $"Updated from ${currentPremiumAmount} {healthProductQuote.CurrentContributionFrequency.GetDescription()}";
                }
            }
        }

        /// <summary>
        /// Submits the cover change. It shows an error and stops when the declaration is
        /// unaccepted, and does nothing when no quote was loaded.
        /// </summary>
        private async Task Next()
        {
            if (!HasAccepted)
            {
                ErrorText = Resources.ChangeCoverNoDeclarationErrorMessage;
                return;
            }

            // HasAccepted is already known to be true here, so the quote null check decides; a
            // null quote leaves ErrorText unchanged.
            if (HasAccepted && healthProductQuote != null)
            {
                ErrorText = "";
                
                // The effective date comes from the quote, not the helper, so the submitted date
                // matches the one displayed, including the today fallback used in LoadData.
                var request = new MembershipPlanCover()
                {
                    EffectiveDate = healthProductQuote.EffectiveDate,
                    HasHadHospitalCoverSince = ChangeCoverRequestHelper.EligibleHospitalProductRequest.HasHadHospitalCoverSince,
                    ProductRateCode = ProductRateCode,
                    TermsAccepted = true,
                    HospitalCode = ChangeCoverRequestHelper.SelectedHospitalCode,
                    ExtrasCode = ChangeCoverRequestHelper.SelectedExtrasCode
                };
                
                // Any failure handling belongs to DataCall; the code below reads result directly.
                var result = await DataCall(async ct => await DataService.UpdateMembershipPlanCover(request, ct));
                
                // On an unsuccessful result no field is changed and SuccessUpdated stays false.
                if (result.IsSucessful)
                {
                    // Rebuilds the new premium text with the asterisk resource appended, for
                    // example "$45.50", a space, the frequency description, then the asterisk
                    // text.
                    NewPremiumText = "$" + healthProductQuote.NewContributionAmount.ToString("0.00") + " " +
                                     healthProductQuote.NewContributionFrequency.GetDescription()+ Resources.AsteriskOnChangeCoverReviewPage;
                    
                    // A delayed update shows the delay titles and leaves the policy-page banner
                    // flag false. An immediate update uses the success titles and enables the
                    // banner.
                    if (result.DelayedUpdate)
                    {
                        SuccessAndDelayed = true;
                        SuccessTitle = Resources.ChangeCoverDelayUpdateTitle;
                        SuccessSubTitle = Resources.ChangeCoverDelayUpdateSubTitle;
                    }
                    else
                    {
                        SuccessTitle = Resources.ChangeCoverUpdateSuccessTitle;
                        SuccessSubTitle = Resources.ChangeCoverUpdateSuccessSubTitle;
                        ShouldShowSuccessBannerInPolicyPage = true;
                    }

                    if (result.ArrearsAmount.HasValue)
                    {
                        // The arrears value is formatted with two decimals, and
                        // the text is set only when the service returns an amount.
                        IsArrearAmount = result.ArrearsAmount.Value;
                        // The two-decimal amount fills the placeholder in the arrears alert
                        // template, for example 12.5 becomes "12.50".
                        ArrearText = string.Format(Resources.ChangeCoverInArrearAlertMessage, IsArrearAmount.ToString("0.00"));
                    }
                  

                    // When PaidToDate is absent, the previous PaidToDate text is kept.
                    if (result.PaidToDate.HasValue)
                    {
                        PaidToDate = $"{result.PaidToDate:dd/MM/yyyy}";
                    }

                    // Same rule as PaidToDate: the next contribution text is set only when the
                    // service returns a date.
                    if (result.NextContribution.HasValue)
                    {
                        NextContribution = $"{result.NextContribution:dd/MM/yyyy}";
                    }

                    // Set last, after all success texts, arrears and dates are assigned, so
                    // anything reacting to this flag sees them already populated.
                    SuccessUpdated = true;
                }
            }
        }

        /// <summary>
        /// Records on the helper whether any inactive product names exist, then builds the legacy
        /// warning when the helper asks for it. The text names the current product when both
        /// current codes are unavailable, otherwise the inactive product names if any; in every
        /// other case it is left unchanged.
        /// </summary>
        private void SetLegacyCoverWarningText(string existingLegacyProduct)
        {
            // Written before the helper's warning flags are read in the same call.
            ChangeCoverRequestHelper.ExistingInactiveProduct = !string.IsNullOrWhiteSpace(existingLegacyProduct);

            if (ChangeCoverRequestHelper.ShowLegacyHospitalCoverWarning)
            {
                if (ChangeCoverRequestHelper.CurrentHospitalCodeNotAvailable &&
                    ChangeCoverRequestHelper.CurrentExtrasCodeNotAvailable)
                {
                    LegacyCoverWarningText =
                        string.Format(Resources.LegacyHospitalNoLongerOfferedWarningText, CurrentProductFullName);
                }
                else if (!string.IsNullOrWhiteSpace(existingLegacyProduct))
                {
                    LegacyCoverWarningText =
                        string.Format(Resources.LegacyHospitalNoLongerOfferedWarningText, existingLegacyProduct);
                }
            }
        }

        /// <summary>
        /// The first tuple value is always false; the second tells PolicyViewModel whether to show
        /// the success banner after an immediate update.
        /// </summary>
        private async Task BackToPolicyDetail()
        {
            await _navigationService.Navigate<PolicyViewModel, (bool, bool)>((false, ShouldShowSuccessBannerInPolicyPage));
        }

        /// <summary>
        /// Opens whatever ProductWebpage holds, which is null if LoadData has not assigned it.
        /// </summary>
        private async Task OpenProductPDF()
        {
            await OpenUrl(ProductWebpage);
        }
    }
}
