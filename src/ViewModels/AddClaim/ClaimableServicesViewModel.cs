/*
 * Claim-wizard step where the user picks the kind of service being claimed. Prepare receives
 * whether a benefit account is required; that flag shapes Steps and is forwarded on navigation.
 * Initialize loads the services and a second list that carries codes, copies codes across by
 * matching names without regard to case, makes sure one item is selected and records its name on
 * Model. A selection change updates every item's IsSelected and Model.ClaimableItem, which gates
 * NextCommand. Next logs an analytics event and moves on to the images step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.AddClaim
{
    public class ClaimableServicesViewModel : BaseViewModel<bool>
    {
        IMvxNavigationService _navigationService;
        IAnalyticsService _analyticsService;

        public ObservableRangeCollection<ClaimableItem> ClaimableItems { get; } = new ObservableRangeCollection<ClaimableItem>();

        public ClaimableServicesViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title
        {
            get
            {
                return Resources.SubmitClaim;
            }
        }

        public override string ScreenName
        {
            get
            {
                return "submit_claim_reference";
            }
        }

        ClaimAddPhoto _model = new ClaimAddPhoto();
        public ClaimAddPhoto Model
        {
            get { return _model; }
            set
            {
                if (Equals(_model, value))
                    return;
                _model = value;
                // Commands are rebuilt on every read, so announcing them makes bindings fetch
                // fresh instances that check the new Model.
                RaisePropertyChanged(nameof(NextCommand));
                RaisePropertyChanged(nameof(SelectionChangedCommand));
                RaisePropertyChanged(nameof(Model));
            }
        }

        public override string[] Steps
        {
            get
            {
                return StepsHelper.Claim(BenefitAccountRequired);
            }
        }

        public override string Subtitle
        {
            get
            {
                return Resources.Reference;
            }
        }

        public override int CurrentStep
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Each read builds a new command whose can-execute check requires a non-blank
        /// Model.ClaimableItem.
        /// </summary>
        public IMvxAsyncCommand NextCommand
        {
            get
            {
                return new MvxAsyncCommand(Next, CanExecuteNext);
            }
        }

        public IMvxCommand<ClaimableItem> SelectionChangedCommand
        {
            get
            {
                return new MvxCommand<ClaimableItem>(SelectionChanged);
            }
        }

        bool _benefitAccountRequired;
        public bool BenefitAccountRequired
        {
            get
            {
                return _benefitAccountRequired;
            }
            private set
            {
                if (_benefitAccountRequired == value)
                    return;
                _benefitAccountRequired = value;
                RaisePropertyChanged(nameof(Steps));
                RaisePropertyChanged(nameof(BenefitAccountRequired));
            }
        }

        /// <summary>
        /// MvvmCross calls Prepare before Initialize, so the flag is already set by the time data
        /// loads.
        /// </summary>
        public override void Prepare(bool parameter)
        {
            BenefitAccountRequired = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // The code treats either list as possibly null. A missing codes list only leaves codes
            // unset, while a null or empty services list leaves the screen with no items.
            var items = await DataCall(DataService.GetClaimableServices);
            var itemsWithCode = await DataCall(DataService.GetClaimableItems);

            if (items != null
                &&
                items.Any())
            {
                // If the service marks no item as selected, the first one is chosen. If several
                // are selected, the first of them supplies Model's name below.
                if (!items.Any(p => p.IsSelected))
                {
                    items.FirstOrDefault().IsSelected = true;
                }

                foreach (var item in items)
                {
                    // Matching is by Name, ignoring case. The first match wins, and an item with
                    // no match keeps its existing Code.
                    var itemWithCode = itemsWithCode?.FirstOrDefault(p => p.Name.Equals(item.Name, StringComparison.InvariantCultureIgnoreCase));

                    if (itemWithCode != null)
                    {
                        item.Code = itemWithCode.Code;
                    }
                }

                ClaimableItems.AddRange(items);
                Model.ClaimableItem = items.First(w => w.IsSelected).Name;
            }
        }

        private async Task Next()
        {
            // The event is logged only when an item name is set, but navigation happens either
            // way.
            if (!string.IsNullOrWhiteSpace(Model.ClaimableItem))
            {
                _analyticsService.LogEvent("claim_item_selected");
            }

            await _navigationService.Navigate<ImagesViewModel, bool>(BenefitAccountRequired);
        }

        private bool CanExecuteNext()
        {
            return !string.IsNullOrWhiteSpace(Model.ClaimableItem);
        }

        private void SelectionChanged(ClaimableItem claimableItem)
        {
            foreach (var item in ClaimableItems)
            {
                // Items whose Code matches the tapped item's Code, ignoring case, are selected
                // with it. An item without a Code is selected only if it is the tapped one, and a
                // null argument clears every item. Example: with A and B both coded "x" and C
                // uncoded, tapping A selects A and B, and tapping C selects only C.
                item.IsSelected = claimableItem != null && (item == claimableItem || (item.Code != null && item.Code.Equals(claimableItem.Code, StringComparison.InvariantCultureIgnoreCase)));
            }

            // Model records only the tapped item's name, even when several items end up selected.
            Model.ClaimableItem = claimableItem?.Name;
        }
    }
}
