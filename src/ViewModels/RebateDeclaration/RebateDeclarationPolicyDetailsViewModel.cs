/*
 * Runs the policy-details step of a rebate declaration flow. It receives the shared
 * RebateDeclarationData from the previous screen, loads membership and rebate declaration details,
 * and starts loading income details in the background. On Next, it waits for that background load,
 * copies the income details and checks the commence date against today. If the date passes, it
 * hands the same model object to either the Medicare screen or the income screen, depending on a
 * global setting. Next awaits the task that Initialize stores, so it relies on Initialize having
 * run first.
 */
using System;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using Fusion.MobileHealthFund.Core.Services;
using Fusion.MobileHealthFund.Core.Helpers;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration
{
    public class RebateDeclarationPolicyDetailsViewModel : BaseViewModel<RebateDeclarationData>
    {
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Starts as an empty model so Steps has something to read before Prepare runs. Prepare
        /// replaces it, and substitutes a fresh model when it is given null.
        /// </summary>
        private RebateDeclarationData _model = new RebateDeclarationData();
        /// <summary>
        /// Kept so Next can wait for the income load to finish before it copies the result into the
        /// model.
        /// </summary>
        private Task<RebateIncomeDetails> _incomeDetailsTask;
        private RebateIncomeDetails _rebateDeclarationIncomeDetails;
        private RebateDeclarationDetails _rebateDeclarationDetails;
        public RebateDeclarationDetails RebateDeclarationDetails
        {
            get => _rebateDeclarationDetails;
            private set
            {
                if (Equals(_rebateDeclarationDetails, value))
                {
                    return;
                }

                _rebateDeclarationDetails = value;
                RaisePropertyChanged(nameof(RebateDeclarationDetails));
            }
        }
        string _membershipId;
        public string MembershipId
        {
            get => _membershipId;
            private set
            {
                if (string.Equals(_membershipId, value))
                {
                    return;
                }

                _membershipId = value;
                RaisePropertyChanged(nameof(MembershipId));
            }
        }

        /// <summary>
        /// Defaults to today, which passes validation because only dates strictly before today are
        /// rejected. A field initializer skips the setter, so the error text starts out unset.
        /// </summary>
        DateTime? _datePremiumReductionToCommence = DateTime.Today;
        public DateTime? DatePremiumReductionToCommence
        {
            get => _datePremiumReductionToCommence;
            set
            {
                if (Equals(_datePremiumReductionToCommence, value))
                {
                    return;
                }

                _datePremiumReductionToCommence = value;
                // Re-checks the date before raising the change notification, so the error text
                // follows each new date as it is picked.
                OnDatePremiumReductionToCommenceChanged();
                RaisePropertyChanged(nameof(DatePremiumReductionToCommence));
            }
        }
        string _datePremiumReductionToCommenceErrorText;
        public string DatePremiumReductionToCommenceErrorText
        {
            get => _datePremiumReductionToCommenceErrorText;
            private set
            {
                if (string.Equals(_datePremiumReductionToCommenceErrorText, value))
                {
                    return;
                }

                _datePremiumReductionToCommenceErrorText = value;
                RaisePropertyChanged(nameof(DatePremiumReductionToCommenceErrorText));
            }
        }

        public RebateDeclarationPolicyDetailsViewModel(IMvxNavigationService navigationService, IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Each read of this property creates a new command object.
        /// </summary>
        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        public override void Prepare(RebateDeclarationData parameter)
        {
            _model = parameter ?? new RebateDeclarationData();
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // MembershipLoaded is passed along so that whether the membership has a single person
            // can be recorded in the model.
            var membership = await DataCall(DataService.GetMembership, MembershipLoaded);

            MembershipId = membership.MembershipId.ToString();

            // When the model already holds details, for example on returning to this screen, they
            // are reused and not fetched again.
            if (_model.RebateDeclarationDetails == null)
            {
                RebateDeclarationDetails = await DataCall(DataService.GetRebateDeclarationDetails);
                _model.RebateDeclarationDetails = RebateDeclarationDetails;

                // The fetched date goes into the model only if the model has none, so an earlier
                // choice is kept. Only the model is filled here; the bound property keeps its own
                // value.
                if (RebateDeclarationDetails?.DatePremiumReductionToCommence != null && _model.DatePremiumReductionToCommence == null)
                {
                    _model.DatePremiumReductionToCommence = RebateDeclarationDetails.DatePremiumReductionToCommence;
                }
            }
            else
            {
                RebateDeclarationDetails = _model.RebateDeclarationDetails;
            }

            // This call is not awaited, so Initialize returns while income details are still
            // loading. IncomeDetailsLoaded stores the result for Next.
            _incomeDetailsTask = BackgroundDataCall<RebateIncomeDetails>(DataService.GetRebateIncomeDetails, System.Threading.CancellationToken.None, IncomeDetailsLoaded);
        }

        Task MembershipLoaded(Models.Membership membership)
        {
            // For example, one person gives true and two people give false. Steps reads this flag.
            _model.IsSingle = membership.People.Count == 1;

            return Task.CompletedTask;
        }

        async Task Next()
        {
            await _incomeDetailsTask;
            // The income details are copied into the model before validation, so they are stored
            // even when the date check fails.
            _model.IncomeDetails = _rebateDeclarationIncomeDetails;

            if (Validate())
            {
                // The date is written to the model only after it passes validation.
                _model.DatePremiumReductionToCommence = DatePremiumReductionToCommence;

                if (GlobalSettings.RebateSettings.ShowMedicareDetailsBeforeIncomeTier)
                {
                    await _navigationService.Navigate<RebateDeclarationMedicareViewModel, RebateDeclarationData>(_model);
                }
                else
                {
                    await _navigationService.Navigate<RebateDeclarationIncomeViewModel, RebateDeclarationData>(_model);
                }
            }
        }

        bool Validate()
        {
            // Clearing the error first means a passing check leaves no stale message.
            DatePremiumReductionToCommenceErrorText = "";
            // Only the date part is compared, so today at any time passes, while yesterday or no
            // date fails.
            if (!DatePremiumReductionToCommence.HasValue || DatePremiumReductionToCommence.Value.Date < DateTime.Today)
            {
                DatePremiumReductionToCommenceErrorText = "Date premium to commence must be after today";
                return false;
            }

            return true;
        }

        void IncomeDetailsLoaded(RebateIncomeDetails rebateDeclarationIncomeDetails)
        {
            _rebateDeclarationIncomeDetails = rebateDeclarationIncomeDetails;
        }

        public override string Title => Resources.RebateDeclaration;
        public override string Subtitle => "Please confirm your policy details";
        public override string ScreenName => "rebate_declaration_policy_details";
        /// <summary>
        /// The step labels depend on IsSingle, set during the membership load, and on two rebate
        /// settings.
        /// </summary>
        public override string[] Steps => StepsHelper.RebateDeclaration(_model.IsSingle, GlobalSettings.RebateSettings.ShowPolicyDetailsStep, GlobalSettings.RebateSettings.ShowMedicareDetailsBeforeIncomeTier);

        public override int CurrentStep => 2;

        /// <summary>
        /// Applies the same date rule as Validate but returns nothing. It only refreshes the error
        /// text as the user edits the date.
        /// </summary>
        void OnDatePremiumReductionToCommenceChanged()
        {
            if (!DatePremiumReductionToCommence.HasValue || DatePremiumReductionToCommence.Value.Date < DateTime.Today)
            {
                DatePremiumReductionToCommenceErrorText = "Date premium to commence must be after today";
            }
            else
            {
                DatePremiumReductionToCommenceErrorText = "";
            }
        }
    }
}
