/*
 * Lets the member choose when the changed cover starts, keeping the chosen date in the
 * ChangeCoverRequestHelper passed in from the cover-selection step. Prepare restores an earlier
 * date from the helper, or defaults to today. Next first checks the date locally, then asks the
 * server whether cover can change on that date. If not, it shows the error screen; otherwise it
 * routes to the extras or hospital product chooser based on the selected cover type.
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
    public class EnterStartDateViewModel : BaseViewModel<ChangeCoverRequestHelper>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Prepare must assign this before anything sets EffectiveDate, because the EffectiveDate
        /// setter writes the date back into it.
        /// </summary>
        private ChangeCoverRequestHelper ChangeCoverRequestHelper;
        
        public override string Title => Resources.UpdateYourCover;
        public override string Subtitle => Resources.WhenWouldYouLikeYourUpdatedCoverToStart;
        public override bool CanAccess => false;
        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);
        
        private bool _hasInvalidEffectiveDate;
        public bool HasInvalidEffectiveDate
        {
            get => _hasInvalidEffectiveDate;
            set
            {
                if (_hasInvalidEffectiveDate == value)
                {
                    return;
                }

                _hasInvalidEffectiveDate = value;
                RaisePropertyChanged(() => HasInvalidEffectiveDate);
            }
        }
        
        private DateTime? _effectiveDate;
        public DateTime? EffectiveDate
        {
            get => _effectiveDate;
            set
            {
                if (_effectiveDate == value)
                {
                    return;
                }

                _effectiveDate = value;
                RaisePropertyChanged(() => EffectiveDate);
                // Every change is mirrored into the helper, so the next screens read the date from
                // there.
                ChangeCoverRequestHelper.EffectiveDate = _effectiveDate;
            }
        }
        
        public EnterStartDateViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }
        
        public override void Prepare(ChangeCoverRequestHelper parameter)
        {
            ChangeCoverRequestHelper = parameter;
            if (ChangeCoverRequestHelper.EffectiveDate.HasValue)
            {
                // The existing date is written to the backing field to skip the setter, so nothing
                // is raised and the helper is not written back to itself.
                _effectiveDate = ChangeCoverRequestHelper.EffectiveDate;
            }
            else
            {
                // Going through the setter raises the change and also stores today's date in the
                // helper.
                EffectiveDate = DateTime.Today;
            }
           
        }
        
        private async Task Next()
        {
            // When there is no date or local validation fails, Next does nothing and the member
            // stays on this screen without a message from this method.
            if (EffectiveDate.HasValue && ValidateDate())
            {
                var result = await DataCall(ct => DataService.ValidateChangeCoverDate(
                    new ValidateChangeCoverDateRequest
                    {
                        ChangeCoverDate = EffectiveDate.Value
                    }, ct));

                // date validation error case
                if (!result.CanChangeCover)
                {
                    await _navigationService.Navigate<UpdateCoverErrorViewModel, UpdateCoverErrorHelper>(
                        new UpdateCoverErrorHelper()
                        {
                            UpdateCoverErrorType = UpdateCoverErrorType.CanNotUpdateForThisPeriod
                        });
                    return;
                }

                // Only ExtraOnly goes to the extras chooser; Combined and HospitalOnly both start
                // with the hospital chooser.
                if (ChangeCoverRequestHelper.SelectedChangeCoverType == ChangeCoverType.ExtraOnly)
                {
                    await _navigationService.Navigate<ChooseExtrasCoverViewModel, ChangeCoverRequestHelper>(
                        ChangeCoverRequestHelper);
                }
                else
                {
                    await _navigationService.Navigate<ChooseHospitalCoverViewModel, ChangeCoverRequestHelper>(
                        ChangeCoverRequestHelper);
                }
            }
        }

        /// <summary>
        /// Returns true only for a date with no invalid-date flag set that falls between today and
        /// two months from today, both ends included.
        /// </summary>
        private bool ValidateDate()
        {
            if (EffectiveDate != null)
            {
                // HasInvalidEffectiveDate has a public setter, so a flag set from outside this
                // class rejects the date whatever its value.
                if (HasInvalidEffectiveDate)
                {
                    return false;
                }

                // DateTime.Today is midnight and AddMonths clamps to the month's last day. For
                // example, starting on the 31st of a month that is followed two months later by a
                // 30-day month, the last accepted day is the 30th.
                if (DateTime.Today <= EffectiveDate && EffectiveDate <= DateTime.Today.AddMonths(2))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
