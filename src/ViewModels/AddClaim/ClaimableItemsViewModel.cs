/*
 * Shows the claimable items and stores the one the user picks on the shared ClaimAddPhoto model.
 * Initialize loads the items through DataCall into the bound collection. NextCommand then writes
 * the chosen name to the model and routes to the benefit-account screen when
 * BenefitAccountRequired is set, or to the summary otherwise.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using MvvmCross.Commands;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Navigation;
using Fusion.MobileHealthFund.Core.Services;
using System.Collections.Specialized;

namespace Fusion.MobileHealthFund.Core.ViewModels.AddClaim
{
    public class ClaimableItemsViewModel : BaseViewModel<ClaimAddPhoto>
	{
		private IMvxNavigationService _navigationService;
		private Fusion.MobileHealthFund.Core.Services.IAnalyticsService _analyticsService;

		/// <summary>
		/// This getter-only collection keeps one instance for bindings. It is filled only in
		/// Initialize.
		/// </summary>
		public ObservableRangeCollection<ClaimableItem> ClaimableItems { get; } = new ObservableRangeCollection<ClaimableItem>();
	
		public ClaimableItemsViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
		{
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.SubmitClaim;

        public override string ScreenName => "submit_claim_reference";

        ClaimAddPhoto _model;
        public ClaimAddPhoto Model
        {
            get => _model;
            set
            {
                if (Equals(_model, value))
                    return;
                _model = value;
                RaisePropertyChanged(() => Steps);
                RaisePropertyChanged(() => Model);
            }
        }

        public override string[] Steps => StepsHelper.Claim(Model.BenefitAccountRequired);

        public override string Subtitle => Resources.Reference;

        /// <summary>
        /// The step is fixed at 3 rather than found by label, as the claim type screen does.
        /// </summary>
        public override int CurrentStep => 3;

        public IMvxAsyncCommand<ClaimableItem> NextCommand => new MvxAsyncCommand<ClaimableItem>(Next);

        public override void Prepare(ClaimAddPhoto parameter)
        {
            Model = parameter;
        }
        
        public override async Task Initialize()
        {
            await base.Initialize();
            // DataCall wraps the service call, and its result can be null. Items are added only
            // when the list is non-null and non-empty, so an empty result leaves the collection
            // untouched.
            var claimableItem = await DataCall(DataService.GetClaimableItems);
            if (claimableItem != null && claimableItem.Any())
            {               
                ClaimableItems.AddRange(claimableItem, NotifyCollectionChangedAction.Add);
            }
        }

        private async Task Next(ClaimableItem claimableItem)
        {
            // A null item sets ClaimableItem to null, and navigation still goes ahead.
            Model.ClaimableItem = claimableItem?.Name;
            // The selection event is logged only when the item has a non-blank name.
            if(!string.IsNullOrWhiteSpace(claimableItem?.Name))
            _analyticsService.LogEvent("claim_item_selected");
            // BenefitAccountRequired adds a benefit-account screen before the summary.
            if (Model.BenefitAccountRequired)
            {
                await _navigationService.Navigate<ClaimUpdateBenefitAccountViewModel, ClaimAddPhoto>(Model);
            }
            else
            {
                await _navigationService.Navigate<SummaryViewModel, ClaimAddPhoto>(Model);
            }
        }
    }
}
