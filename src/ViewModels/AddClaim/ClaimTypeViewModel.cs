/*
 * Lets the user mark a claim as third-party or first-party during the claim wizard. It receives
 * the shared ClaimAddPhoto model through Prepare, records the choice in IsThirdPartyClaim, and
 * navigates to SummaryViewModel with that same model. Steps and CurrentStep are computed from the
 * model, so assigning Model re-raises both.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Navigation;
using Fusion.MobileHealthFund.Core.Services;


namespace Fusion.MobileHealthFund.Core.ViewModels.AddClaim
{
    public class ClaimTypeViewModel : BaseViewModel<ClaimAddPhoto>
    {
        private IMvxNavigationService _navigationService;
        private Fusion.MobileHealthFund.Core.Services.IAnalyticsService _analyticsService;
        ClaimAddPhoto _model;


        public ClaimTypeViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
		{
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.SubmitClaim;

        public override string ScreenName => "submit_claim_type";

        public ClaimAddPhoto Model
        {
            get => _model;
            set
            {
                // Skipping an equal value avoids re-raising the three notifications below.
                if (Equals(_model, value))
                    return;
                _model = value;
                // Steps and CurrentStep read Model, so they are re-raised here. Steps dereferences
                // Model, so Prepare must run before the view reads it.
                RaisePropertyChanged(() => Steps);
                RaisePropertyChanged(() => CurrentStep);
                RaisePropertyChanged(() => Model);
            }
        }

        public override string[] Steps => StepsHelper.Claim(Model.BenefitAccountRequired);

        public override string Subtitle => Resources.AddClaimType;

        /// <summary>
        /// The step number is found by looking up the AddClaimType label in the list from
        /// StepsHelper, so it follows whichever step list BenefitAccountRequired selects.
        /// </summary>
        public override int CurrentStep => StepsHelper.GetCurrentStep(Steps?.ToList(), Resources.AddClaimType);

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);
        /// <summary>
        /// The two tap commands set the claim type and navigate at once, without going through the
        /// check in Next. Here true means third-party and false means first-party.
        /// </summary>
        public IMvxCommand ThirdParyClaimCommand => new MvxCommand(async () => await SetClaimType(true));
        
        public IMvxCommand FirstParyClaimCommand => new MvxCommand(async () => await SetClaimType(false));

        public override void Prepare(ClaimAddPhoto parameter)
        {
            Model = parameter;
        }

        private async Task Next()
        {
            // A null value means nothing has been chosen yet, so the user stays on this screen and
            // sees the error.
            if (!Model.IsThirdPartyClaim.HasValue)
            {
                ErrorText = Resources.YouMustSelectClaimType;
            }
            else
            {
                ErrorText = "";
                await _navigationService.Navigate<SummaryViewModel, ClaimAddPhoto>(Model);
            }              
        }

        private async Task SetClaimType(bool claimType)
        {
            Model.IsThirdPartyClaim = claimType;
            await _navigationService.Navigate<SummaryViewModel, ClaimAddPhoto>(Model);
        }
    }
}
