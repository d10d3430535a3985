/*
 * Runs the About You step of changing cover, editing the income tier and the hospital-cover
 * history held in a shared ChangeCoverRequestHelper. Prepare copies both values from the helper's
 * EligibleHospitalProductRequest into bindable properties, and NextCommand writes them back before
 * navigating to ChooseHospitalCoverViewModel with the same helper, so later steps see the edits.
 */
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.ChangeCover;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership.UpdateCover
{
    public class AboutYouViewModel : BaseViewModel<ChangeCoverRequestHelper>
    {
        readonly IMvxNavigationService _navigationService;
        readonly IAnalyticsService _analyticsService;

        public AboutYouViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.UpdateYourCover;

        public override string Subtitle => Resources.AboutYou;

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        /// <summary>
        /// Kept for the whole step and passed on to the next screen; the edits reach it only when
        /// Next runs.
        /// </summary>
        public ChangeCoverRequestHelper ChangeCoverRequestHelper;

        public override bool CanAccess => false;

        public override void Prepare(ChangeCoverRequestHelper parameter)
        {
            ChangeCoverRequestHelper = parameter;
            // The parameter and its EligibleHospitalProductRequest must not be null, as both are
            // dereferenced here.
            HasHadHospitalCoverSince = ChangeCoverRequestHelper.EligibleHospitalProductRequest.HasHadHospitalCoverSince;
            IncomeTier = ChangeCoverRequestHelper.EligibleHospitalProductRequest.IncomeTier;
        }

        /// <summary>
        /// A null tier is carried from the request and back to it unchanged.
        /// </summary>
        int? _incomeTier;
        public int? IncomeTier
        {
            get => _incomeTier;
            set
            {
                if (_incomeTier == value)
                    return;

                _incomeTier = value;
                RaisePropertyChanged(() => IncomeTier);
            }
        }

        bool _hasHadHospitalCoverSince;
        public bool HasHadHospitalCoverSince
        {
            get => _hasHadHospitalCoverSince;
            set
            {
                if (_hasHadHospitalCoverSince == value)
                    return;

                _hasHadHospitalCoverSince = value;
                RaisePropertyChanged(() => HasHadHospitalCoverSince);
            }
        }

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        async Task Next()
        {
            // Leaving without Next leaves the request as it was, since until here the edits live
            // only in the properties.
            ChangeCoverRequestHelper.EligibleHospitalProductRequest.HasHadHospitalCoverSince = HasHadHospitalCoverSince;
            ChangeCoverRequestHelper.EligibleHospitalProductRequest.IncomeTier = IncomeTier;

            await _navigationService.Navigate<ChooseHospitalCoverViewModel, ChangeCoverRequestHelper>(ChangeCoverRequestHelper);
        }
    }
}
