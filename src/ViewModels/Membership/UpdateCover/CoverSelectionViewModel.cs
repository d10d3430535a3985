/*
 * Drives the first step of a cover change: it loads the member's current hospital and extras
 * cover, lets the member pick a combined, hospital-only or extras-only cover, and then moves on to
 * choosing a start date. MvvmCross calls Prepare before Initialize, so the shared
 * ChangeCoverRequestHelper is already set when Initialize copies the current codes and product
 * names into it. Changing SelectedCover recomputes whether to warn about dropping hospital cover.
 * Next writes the choice and that warning flag into the helper and fetches the rebate income tier.
 * It then clears any earlier product codes and passes the helper to the start-date screen.
 */
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.ChangeCover;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership.UpdateCover
{
    public class CoverSelectionViewModel : BaseViewModel<ChangeCoverRequestHelper>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Request state set in Prepare, filled in by Initialize and Next, and handed to the next
        /// screen; it must be set before Initialize runs, since Initialize writes into it without a
        /// null check.
        /// </summary>
        public ChangeCoverRequestHelper ChangeCoverRequestHelper;
        
        public override string Title => Resources.UpdateYourCover;
        public override string Subtitle => Resources.DesiredCover;
        public override bool CanAccess => false;
        /// <summary>
        /// The getter builds a new command object each time it is read, so it is not cached.
        /// </summary>
        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);
        public IMvxAsyncCommand ExitCommand => new MvxAsyncCommand(ExitTapped);
        
        private ChangeCoverType _currentCover;
        public ChangeCoverType CurrentCover
        {
            get => _currentCover;
            private set
            {
                // Every property here returns early when the value is unchanged, so
                // PropertyChanged fires only on a real change.
                if (_currentCover == value)
                {
                    return;
                }

                _currentCover = value;
                RaisePropertyChanged(() => CurrentCover);
            }
        }

        private ChangeCoverType _selectedCover; 
        public ChangeCoverType SelectedCover
        {
            get => _selectedCover;
            set
            {
                if (_selectedCover == value)
                {
                    return;
                }

                _selectedCover = value;
                // The warning flag is recomputed before SelectedCover's own notification, so a
                // listener reacting to the new selection already sees the updated
                // ShowHospitalWaringLabel.
                OnSelectedCoverChanged();
                RaisePropertyChanged(() => SelectedCover);
            }
        }
        
        private TextContent _changeCoverHelpContent;
        public TextContent ChangeCoverHelpContent
        {
            get => _changeCoverHelpContent;
            private set
            {
                // The static object.Equals accepts null on either side, so clearing the content or
                // loading it for the first time does not throw.
                if (Equals(_changeCoverHelpContent, value))
                {
                    return;
                }

                _changeCoverHelpContent = value;
                RaisePropertyChanged(() => ChangeCoverHelpContent);
            }
        }

        private string _memberShipClassDescription;
        public string MemberShipClassDescription
        {
            get => _memberShipClassDescription;
            private set
            {
                // Ordinal comparison treats strings as equal only when every character matches
                // exactly, with no culture or case folding.
                if (string.Equals(_memberShipClassDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _memberShipClassDescription = value;
                RaisePropertyChanged(() => MemberShipClassDescription);
            }
        }

        private bool _currentlyHasHospital;
        public bool CurrentlyHasHospital
        {
            get => _currentlyHasHospital;
            private set
            {
                if (_currentlyHasHospital == value)
                {
                    return;
                }

                _currentlyHasHospital = value;
                RaisePropertyChanged(() => CurrentlyHasHospital);
            }
        }

        private bool _currentlyHasExtras;
        public bool CurrentlyHasExtras
        {
            get => _currentlyHasExtras;
            private set
            {
                if (_currentlyHasExtras == value)
                {
                    return;
                }

                _currentlyHasExtras = value;
                RaisePropertyChanged(() => CurrentlyHasExtras);
            }
        }

        private bool _isCurrentHospitalProductActive;
        public bool IsCurrentHospitalProductActive
        {
            get => _isCurrentHospitalProductActive;
            private set
            {
                if (_isCurrentHospitalProductActive == value)
                {
                    return;
                }

                _isCurrentHospitalProductActive = value;
                RaisePropertyChanged(() => IsCurrentHospitalProductActive);
            }
        }

        private bool _isCurrentExtrasProductActive;

        public bool IsCurrentExtrasProductActive
        {
            get => _isCurrentExtrasProductActive;
            private set
            {
                if (_isCurrentExtrasProductActive == value)
                {
                    return;
                }

                _isCurrentExtrasProductActive = value;
                RaisePropertyChanged(() => IsCurrentExtrasProductActive);
            }
        }

        private string _currentHospitalCoverName;
        public string CurrentHospitalCoverName
        {
            get => _currentHospitalCoverName;
            private set
            {
                if (string.Equals(_currentHospitalCoverName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currentHospitalCoverName = value;
                RaisePropertyChanged(() => CurrentHospitalCoverName);
            }
        }

        private string _currentExtrasCoverName;
        public string CurrentExtrasCoverName
        {
            get => _currentExtrasCoverName;
            private set
            {
                if (string.Equals(_currentExtrasCoverName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currentExtrasCoverName = value;
                RaisePropertyChanged(() => CurrentExtrasCoverName);
            }
        }

        private  bool  _showHospitalWaringLabel;
        public bool  ShowHospitalWaringLabel
        {
            get => _showHospitalWaringLabel;
            set
            {
                if (_showHospitalWaringLabel == value)
                {
                    return;
                }

                _showHospitalWaringLabel = value;
                RaisePropertyChanged(() => ShowHospitalWaringLabel);
            }
        }
        
        /// <summary>
        /// The cover options offered, in this order; this class itself never reads the array.
        /// </summary>
        public ChangeCoverType[] Covers = { ChangeCoverType.Combined, ChangeCoverType.HospitalOnly, ChangeCoverType.ExtraOnly };

        public CoverSelectionViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }
        
        public override async Task Initialize()
        {
            await base.Initialize();
            var response = await DataCall(DataService.GetCurrentCoverDetails);
            // When the details call returns null, the flags and helper keep their earlier values,
            // and CurrentCover stays at the enum's default value on a first load.
            if (response != null)
            {
                CurrentlyHasHospital = response.HasHospitaCover;
                CurrentlyHasExtras = response.HasExtrasCover;

                IsCurrentHospitalProductActive = response.IsHospitalCoverActive;
                IsCurrentExtrasProductActive = response.IsExtrasCoverActive;

                CurrentHospitalCoverName = response.HospitalCoverName;
                CurrentExtrasCoverName = response.ExtrasCoverName;

                // An inactive product is flagged as not available in the helper. For example, an
                // active hospital product with an inactive extras product gives
                // CurrentHospitalCodeNotAvailable false and CurrentExtrasCodeNotAvailable true.
                ChangeCoverRequestHelper.CurrentExtrasCodeNotAvailable = !IsCurrentExtrasProductActive;
                ChangeCoverRequestHelper.CurrentHospitalCodeNotAvailable = !IsCurrentHospitalProductActive;
                ChangeCoverRequestHelper.CurrentExtrasCode = response.AncillarySetCode;
                ChangeCoverRequestHelper.CurrentHospitalCode = response.HospitalSetCode;
                ChangeCoverRequestHelper.CurrentExtrasProductName = response.ExtrasCoverName;
                ChangeCoverRequestHelper.CurrentHospitalProductName = response.HospitalCoverName;
                
                // Both covers give Combined, hospital alone gives HospitalOnly, and every other
                // case gives ExtraOnly, including a member with neither cover.
                var coverType = CurrentlyHasHospital && CurrentlyHasExtras ? ChangeCoverType.Combined :
                    CurrentlyHasHospital ? ChangeCoverType.HospitalOnly : ChangeCoverType.ExtraOnly;
                CurrentCover = coverType;
            }

            // The selection starts as the current cover, so no warning shows at first. If the two
            // already match, the setter's guard skips OnSelectedCoverChanged, which leaves the
            // warning false, as the formula would also give.
            SelectedCover = CurrentCover;
            
            // The help content is fetched even when the cover details failed, and it is assigned
            // as returned, including null.
            var apiResult = await DataCall(ct => DataService.GetAppContent(ContentType.ChangeCoverGeneralInfo, ct));
            ChangeCoverHelpContent = apiResult;
        }

        public override void Prepare(ChangeCoverRequestHelper parameter)
        {
            ChangeCoverRequestHelper = parameter;
            // The helper's membership class description is inserted into the localised question
            // text.
            MemberShipClassDescription = string.Format(Resources.WhatTypeOfCoverDoYouRequire,
                ChangeCoverRequestHelper.MemberShipClassDescription);
        }

        private void OnSelectedCoverChanged()
        {
            // The warning shows only when the member now has some hospital cover and picks extras
            // only. For example, current Combined with selection ExtraOnly gives true, while
            // current ExtraOnly with the same selection gives false.
            ShowHospitalWaringLabel = CurrentCover != ChangeCoverType.ExtraOnly && SelectedCover == ChangeCoverType.ExtraOnly;
        }
        
        private async Task Next()
        {
            // The selection and warning flag are written to the helper before the rebate call, so
            // they stay in it even if the member remains here after a failure.
            ChangeCoverRequestHelper.SelectedChangeCoverType = SelectedCover;
            ChangeCoverRequestHelper.ShowOptingOutHospitalCoverWarning = ShowHospitalWaringLabel;
            
            // If the call fails and returns null, the member stays on this screen.
            var apiResult = await DataCall(DataService.GetRebateIncomeDetails);
            if (apiResult == null)
            {
                return;
            }
            
            // The income tier is stored on the eligible hospital product request, which the helper
            // must already hold at this point.
            ChangeCoverRequestHelper.EligibleHospitalProductRequest.IncomeTier = apiResult.CurrentTier;
            
            // Earlier product choices are cleared so the later product screens start with nothing
            // selected for the newly chosen cover type.
            ChangeCoverRequestHelper.SelectedHospitalCode = null;
            ChangeCoverRequestHelper.SelectedExtrasCode = null;
            
            await _navigationService.Navigate<EnterStartDateViewModel, ChangeCoverRequestHelper>(ChangeCoverRequestHelper);
        }

        private async Task ExitTapped()
        {
            // Exit closes only this view model; the helper is left as it is.
            await _navigationService.Close(this);
        }
    }
}
