/*
 * Handles the reference-entry step of claim submission: Prepare receives the claim model from the
 * previous step, and Next logs when a reference was typed, then forwards the same model either to
 * the benefit-account update step or to the summary.
 */
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;

namespace Fusion.MobileHealthFund.Core.ViewModels.AddClaim
{
    public class ReferenceEntryViewModel : BaseViewModel<ClaimAddPhoto>
    {
        private IMvxNavigationService _navigationService;
        private IAnalyticsService _analyticsService;

        public ReferenceEntryViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        private ClaimAddPhoto _model;

        public override string Title => Resources.SubmitClaim;

        public override string ScreenName => "submit_claim_reference";

        public ClaimAddPhoto Model
        {
            get => _model;
            set
            {
                if (Equals(_model, value)) return;
                _model = value;
                // Steps reads Model.BenefitAccountRequired, so replacing the model must also
                // refresh the step list.
                RaisePropertyChanged(() => Steps);
                RaisePropertyChanged(() => Model);
            }
        }

        public override string[] Steps => Helpers.StepsHelper.Claim(Model.BenefitAccountRequired);
        public override string Subtitle => Resources.Reference;
        public override int CurrentStep => 3;
        
        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        public override void Prepare(ClaimAddPhoto parameter)
        {
            Model = parameter;
        }

        private async Task Next()
        {
            // Only a non-blank reference triggers the event, and just the event name is logged,
            // not the reference itself.
            if (!string.IsNullOrWhiteSpace(Model.Reference))
            {
                _analyticsService.LogEvent("reference_entered");
            }
            // When bank details are still required they are collected before the summary; the
            // return keeps the model from also being sent to the summary.
            if (Model.BenefitAccountRequired)
            {
                await _navigationService.Navigate<ClaimUpdateBenefitAccountViewModel, ClaimAddPhoto>(Model);
                return;
            }
		
            await _navigationService.Navigate<SummaryViewModel, ClaimAddPhoto>(Model);
        }
    }
}
