/*
 * Drives the first step of claim submission by loading the member's benefit account and
 * membership, working out whether the signed-in person is the policy holder, and setting flags
 * that decide whether the user can proceed, must supply bank details, or sees a message naming the
 * policy holder. BenefitAccountRequired shapes the step list and is handed to the images step by
 * Next. A downtime alert lookup then runs in the background and may set ErrorText.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Extensions;
using Fusion.MobileHealthFund.Core.Helpers;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.PaymentDetail;
using Fusion.MobileHealthFund.Core.Services;
using System.Threading;

namespace Fusion.MobileHealthFund.Core.ViewModels.AddClaim
{
    public class IntroViewModel : BaseViewModel
    {
        private IMvxNavigationService _navigationService;
        private IAnalyticsService _analyticsService;

        public IntroViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        private BenefitAccount _benefitAccount;
        private bool _canEdit;
        private bool _showMessage;
        private bool _canProceed;
        private bool _benefitAccountRequired;
        private string _message;

        public override string Title => Resources.SubmitClaim;
        public override string ScreenName => "submit_claim_intro";
        /// <summary>
        /// The step list depends on whether bank details must be collected, so it is rebuilt from
        /// BenefitAccountRequired on every read.
        /// </summary>
        public override string[] Steps => StepsHelper.Claim(BenefitAccountRequired);
        public override int CurrentStep => 1;
        public override string Subtitle => Resources.HowToClaim;

        public BenefitAccount BenefitAccount
        {
            get => _benefitAccount;
            private set
            {
                if (Equals(_benefitAccount, value)) return;
                _benefitAccount = value;
                RaisePropertyChanged(() => BenefitAccount);
            }
        }

        public bool CanEdit
        {
            get => _canEdit;
            private set
            {
                if (_canEdit == value) return;
                _canEdit = value;
                RaisePropertyChanged(() => CanEdit);
            }
        }

        public bool ShowMessage
        {
            get => _showMessage;
            private set
            {
                if (_showMessage == value) return;
                _showMessage = value;
                RaisePropertyChanged(() => ShowMessage);
            }
        }

        public bool CanProceed
        {
            get => _canProceed;
            private set
            {
                if (_canProceed == value) return;
                _canProceed = value;
                RaisePropertyChanged(() => CanProceed);
            }
        }

        public bool BenefitAccountRequired
        {
            get => _benefitAccountRequired;
            private set
            {
                if (_benefitAccountRequired == value) return;
                _benefitAccountRequired = value;
                // Steps is raised as well because it is derived from this flag; without it a bound
                // step indicator would keep showing the old list.
                RaisePropertyChanged(() => Steps);
                RaisePropertyChanged(() => BenefitAccountRequired);
            }
        }

        public string Message
        {
            get => _message;
            private set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal)) return;
                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            BenefitAccount = await DataCall(DataService.GetMembershipBenefitAccount);
            var membership = await DataCall(DataService.GetMembership);
            CanEdit = BenefitAccount != null;

            var personId = await UserSettings.GetPersonId();
            // The signed-in person is matched by PersonId; a null membership or People list leaves
            // person null, which counts as not the policy holder.
            var person = membership?.People?.FirstOrDefault(p => p.PersonId == personId);
            // A person counts as the policy holder when flagged so or when not a dependant, so
            // IsPolicyHolder false with IsDependant false still gives true.
            var isPolicyHolder = person != null && (person.IsPolicyHolder || !person.IsDependant);
            var policyHolderName = membership?.People?.FirstOrDefault(p => p.IsPolicyHolder)?.Name;
            
            // Editing rights follow policy-holder status alone, replacing the value set from the
            // benefit account above.
            CanEdit = isPolicyHolder;
            
            if (!CanEdit)
            {
                // Bank details count as missing only when account name, BSB and account number are
                // all blank; a null account or BankAccount makes every check blank, while any one
                // filled field lets a non-policy-holder proceed.
                if (string.IsNullOrWhiteSpace(BenefitAccount?.BankAccount?.AccountName) && string.IsNullOrWhiteSpace(BenefitAccount?.BankAccount?.Bsb) && string.IsNullOrWhiteSpace(BenefitAccount?.BankAccount?.AccountNumber))
                {
                    ShowMessage = true;
                    Message = string.Format(Resources.AddClaimNoBenefitAccountNotPolicyHolder, policyHolderName);
                }
                else
                {
                    CanProceed = true;
                }
            }
            else if (CanEdit && string.IsNullOrWhiteSpace(BenefitAccount?.BankAccount?.AccountName) && string.IsNullOrWhiteSpace(BenefitAccount?.BankAccount?.Bsb) && string.IsNullOrWhiteSpace(BenefitAccount?.BankAccount?.AccountNumber))
            {
                // A policy holder without bank details is not given CanProceed here; instead this
                // flag is passed on by Next so the details can be collected later.
                BenefitAccountRequired = true;
            }
            else
            {
                CanProceed = true;
            }

            // The alert fetch is not awaited and uses no cancellation, so Initialize finishes
            // without it and results arrive later through DowntimeAlertsReceived.
            BackgroundDataCall<System.Collections.Generic.IList<DowntimeAlert>>(
                async (ct) => await DataService.GetDowntimeAlerts(AppFeature.SubmitClaim, ct),
                CancellationToken.None,
                DowntimeAlertsReceived);
        }

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        private async Task Next()
        {
            // The flag travels as the navigation parameter, so the images step knows whether bank
            // details are still needed.
            await _navigationService.Navigate<ImagesViewModel, bool>(BenefitAccountRequired);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            _analyticsService.LogEvent("user_starts_claim_submission");
        }

        private void DowntimeAlertsReceived(System.Collections.Generic.IList<DowntimeAlert> downtimeAlerts)
        {
            if (downtimeAlerts != null && downtimeAlerts.Any())
            {
                // Only SubmitClaim alerts triggered within the last eight minutes qualify and the
                // newest wins; alerts from 3 and 6 minutes ago yield the 3-minute one, while one
                // from 10 minutes ago is ignored.
                var downtimeAlert = downtimeAlerts
                    .Where(d => d.AppFeatureEnum == AppFeature.SubmitClaim &&
                                DateTimeOffset.Now.AddMinutes(-8d) < d.DateTriggered)
                    .OrderByDescending(d => d.DateTriggered)
                    .FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(downtimeAlert?.Message))
                {
                    ErrorText = downtimeAlert.Message;
                }
            }
        }
    }
}
