/*
 * Collects the date a premium reduction is to start, as one step that receives the shared
 * RebateDeclarationData from navigation and returns it on close. Prepare takes the parameter, or a
 * fresh object when it is null, and seeds the date from it, otherwise leaving today. Initialize
 * then loads the membership id and fetches rebate declaration details only when the model lacks
 * them, storing them on the model. Update validates the date and writes it to the model before
 * Close hands the same model back to the caller.
 */
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;

namespace Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration
{
    public class RebateDeclarationUpdatePolicyDetailsViewModel : BaseViewModel<RebateDeclarationData, RebateDeclarationData>
    {
        /// <summary>
        /// Starts as an empty object so the model is never null. Prepare replaces it with the
        /// navigation parameter, and this same instance is returned on close.
        /// </summary>
        private RebateDeclarationData _model = new RebateDeclarationData();
        private RebateDeclarationDetails _rebateDeclarationDetails;
        private string _membershipId;
        /// <summary>
        /// Defaults to today's date so the field starts on a value that passes Validate. Prepare
        /// overwrites it only when the incoming model already holds a date.
        /// </summary>
        private DateTime? _datePremiumReductionToCommence = DateTime.Today;
        private string _datePremiumReductionToCommenceErrorText;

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
                RaisePropertyChanged(() => RebateDeclarationDetails);
            }
        }

        public string MembershipId
        {
            get => _membershipId;
            private set
            {
                if (string.Equals(_membershipId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _membershipId = value;
                RaisePropertyChanged(() => MembershipId);
            }
        }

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
                RaisePropertyChanged(() => DatePremiumReductionToCommence);
            }
        }

        public string DatePremiumReductionToCommenceErrorText
        {
            get => _datePremiumReductionToCommenceErrorText;
            private set
            {
                if (string.Equals(_datePremiumReductionToCommenceErrorText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _datePremiumReductionToCommenceErrorText = value;
                RaisePropertyChanged(() => DatePremiumReductionToCommenceErrorText);
            }
        }

        public override string Title => Resources.RebateDeclaration;
        public override string Subtitle => "Please confirm your policy details";
        public override string ScreenName => "rebate_declaration_update_policy_details";

        public RebateDeclarationUpdatePolicyDetailsViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
        }

        public IMvxAsyncCommand UpdateCommand => new MvxAsyncCommand(Update);


        public override void Prepare(RebateDeclarationData parameter)
        {
            _model = parameter ?? new RebateDeclarationData();

            // Without a stored date the today default stays: a first visit shows today, while a
            // return visit with the same model shows the date saved earlier.
            if (_model.DatePremiumReductionToCommence.HasValue)
            {
                DatePremiumReductionToCommence = _model.DatePremiumReductionToCommence.Value;
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            var membership = await DataCall(DataService.GetMembership);
            MembershipId = membership.MembershipId.ToString();

            // Details fetched here are stored on the model, so reopening this step with that model
            // reuses them instead of calling the data service again.
            if (_model.RebateDeclarationDetails == null)
            {
                var details = await DataCall(DataService.GetRebateDeclarationDetails);
                RebateDeclarationDetails = details;
                _model.RebateDeclarationDetails = RebateDeclarationDetails;
            }
            else
            {
                RebateDeclarationDetails = _model.RebateDeclarationDetails;
            }
        }

        private async Task Update()
        {
            if (Validate())
            {
                // The date is copied to the model only after it passes, so a rejected date never
                // reaches the caller.
                _model.DatePremiumReductionToCommence = DatePremiumReductionToCommence;
                await Close(_model);
            }
        }

        private bool Validate()
        {
            // Clears the message first so an earlier error disappears once the date becomes valid.
            DatePremiumReductionToCommenceErrorText = "";

            // Only the date part is compared, so any time on today's date passes while an earlier
            // day or a cleared (null) value fails. For example, if today is 10 March, picking 10
            // March returns true, and 9 March sets the error text and returns false.
            if (!DatePremiumReductionToCommence.HasValue || DatePremiumReductionToCommence.Value.Date < DateTime.Today)
            {
                DatePremiumReductionToCommenceErrorText = "Date premium to commence must be after today";
                return false;
            }

            return true;
        }
    }
}
