/*
 * Lets a member choose an income tier for the rebate declaration and confirm it. Prepare copies
 * the passed tiers, current tier, disclaimer and income type into the view model and marks the
 * current tier as selected. Initialize then loads page text content and the membership through
 * DataCall, one after the other. Update can be reached through either command. It checks that a
 * tier is chosen and the declaration is accepted, then sends the tier id to DataService. On
 * success it logs an analytics event and closes with the chosen tier and the returned contribution
 * amount and frequency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Fusion.MobileHealthFund.Core.Extensions;
using Fusion.MobileHealthFund.Core.Models;

namespace Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration
{
    public class RebateUpdateIncomeViewModel : BaseViewModel<RebateIncomeDetails, UpdateRebateIncomeTierResponse>
    {
        private readonly IMvxNavigationService _navigationService;
        private string _incomeType;
        private bool _isSingle;
        private RebateIncomeTier _selectedRebateIncomeTier;

        public override string Title => Resources.UpdateIncomeTier;

        /// <summary>
        /// When an income type is set, it is lowercased into the confirm-income resource format,
        /// with a trailing asterisk added when a disclaimer is present: the type "Family" with a
        /// disclaimer gives "family*". When the type is blank, the plain confirm-income text is
        /// used instead.
        /// </summary>
        public override string Subtitle =>
            !string.IsNullOrWhiteSpace(_incomeType)
                ? string.Format(Resources.PleaseConfirmYourItemIncome,
                    string.IsNullOrWhiteSpace(Disclaimer) ? _incomeType.ToLower() : _incomeType.ToLower() + "*")
                : $"{Resources.PleaseConfirmYourIncome}";

        public override string ScreenName => "rebate_update_income";

        private int? _selectedTier;

        public int? SelectedTier
        {
            get => _selectedTier;
            set
            {
                if (_selectedTier == value) return; 
                
                _selectedTier = value;
                RaisePropertyChanged(() => SelectedTier);
            }
        }

        private IList<RebateIncomeTier> _tiers;

        public IList<RebateIncomeTier> Tiers
        {
            get => _tiers;
            private set
            {
                if (Equals(_tiers, value)) return;
                
                _tiers = value;
                RaisePropertyChanged(() => Tiers);
            } 
        }

        private string _disclaimer;
        
        public string Disclaimer
        {
            get => _disclaimer;
            private set
            {
                if (string.Equals(_disclaimer, value, StringComparison.Ordinal)) return;

                _disclaimer = value;
                // Subtitle reads Disclaimer to decide on the asterisk, so a Subtitle change is
                // raised here as well.
                RaisePropertyChanged(() => Subtitle);
                RaisePropertyChanged(() => Disclaimer);
            }
        }
        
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

        private string _hasAcceptedErrorMessage;

        public string HasAcceptedErrorMessage
        {
            get => _hasAcceptedErrorMessage;
            set
            {
                if (string.Equals(_hasAcceptedErrorMessage, value, StringComparison.Ordinal)) return;

                _hasAcceptedErrorMessage = value;
                RaisePropertyChanged(() => HasAcceptedErrorMessage);
            }
        }

        private TextContent _rebateDeclarationIncomeDetailsContent;

        public TextContent RebateDeclarationIncomeDetailsContent
        {
            get => _rebateDeclarationIncomeDetailsContent;
            private set
            {
                if (Equals(_rebateDeclarationIncomeDetailsContent, value)) return;

                _rebateDeclarationIncomeDetailsContent = value;
                RaisePropertyChanged(() => RebateDeclarationIncomeDetailsContent);
            }
        }
        
        public RebateUpdateIncomeViewModel(IMvxNavigationService navigationService, IBvmConstructor bvmConstructor) 
            : base(bvmConstructor)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(RebateIncomeDetails parameter)
        {
            // A null parameter returns early and leaves the tiers, selected tier, disclaimer and
            // income type unset.
            if (parameter is null) return;

            Tiers = parameter.Tiers;
            SelectedTier = parameter.CurrentTier;
            Disclaimer = parameter.Disclaimer;
            _incomeType = parameter.IncomeType;
            
            // Only the tier whose TierId equals the current tier gets IsSelected set. No other
            // tier is cleared, and an id with no matching tier changes nothing.
            if (SelectedTier.HasValue)
            {
                var tier = Tiers.FirstOrDefault(t => t.TierId == SelectedTier);

                if (tier != null)
                    tier.IsSelected = true;
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            
            // ContentError does nothing, so a failed content load leaves
            // RebateDeclarationIncomeDetailsContent unset and the membership is still requested
            // afterwards.
            await DataCall(ct => DataService.GetAppContent(ContentType.RebateDeclarationIncomeDetails, ct), ContentSuccess, ContentError);
            
            await DataCall(DataService.GetMembership, MembershipLoaded);
        }

        private Task MembershipLoaded(Models.Membership membership)
        {
            // A membership with exactly one person counts as single.
            _isSingle = membership.People.Count == 1;

            return Task.CompletedTask;
        }

        private Task ContentSuccess(TextContent content)
        {
            RebateDeclarationIncomeDetailsContent = content;

            return Task.CompletedTask;
        }
        
        private Task ContentError(Exception e)
        {
            return Task.CompletedTask;
        }

        public IMvxAsyncCommand UpdateCommand => new MvxAsyncCommand(Update);
        
        /// <summary>
        /// Takes a tier id from the view, so one action both sets the tier and submits it through
        /// the same Update path.
        /// </summary>
        public IMvxAsyncCommand<int> UpdateWithTierCommand => new MvxAsyncCommand<int>(UpdateWithTier);
        
        private async Task Update()
        {
            // Nothing is sent unless Validate passes, and Validate also ensures that SelectedTier
            // has a value for the .Value read below.
            if (Validate())
            {
                ErrorText = string.Empty;
                
                // The tier object is looked up now so that UpdateSuccessful can return it. It is
                // null when no tier in Tiers has the selected id.
                _selectedRebateIncomeTier = Tiers.FirstOrDefault(t => t.TierId == SelectedTier);
                
                await DataCall(ct => DataService.UpdateRebateIncomeDetails(new UpdateRebateIncomeTierRequest
                {
                    TierId = SelectedTier.Value
                }, ct), UpdateSuccessful);
            }
        }

        private async Task UpdateWithTier(int tier)
        {
            SelectedTier = tier;
            
            await Update();
        }
        
        private async Task UpdateSuccessful(RebateDeclarationResponse rebateDeclarationResponse)
        {
            AnalyticsService.LogEvent("rebate_update_income_successful");

            // Because of the null-conditional reads, a null service response gives null
            // contribution amount and frequency rather than an exception.
            await Close(new UpdateRebateIncomeTierResponse
            {
                IncomeTier = _selectedRebateIncomeTier,
                ContributionAmount = rebateDeclarationResponse?.ContributionAmount,
                ContributionFrequency = rebateDeclarationResponse?.ContributionFrequency
            });
        }

        /// <summary>
        /// Both checks always run, so a missing tier and a missing acceptance are caught in one
        /// pass. Only the acceptance failure sets a message.
        /// </summary>
        private bool Validate()
        {
            var isValid = true;
            
            if (!SelectedTier.HasValue)
            {
                isValid = false;
            }

            if (!HasAccepted)
            {
                HasAcceptedErrorMessage = Resources.YouMustDeclareTheAboveIsCorrect;
                isValid = false;
            }
            
            return isValid;
        }
    }
}
