/*
 * Collects the bank account for paying a claim benefit and submits it as the member's benefit
 * account. Prepare receives the claim model, and Initialize loads the member's contribution
 * account so its bank details can be offered for copying. Each BSB edit starts a background lookup
 * whose result sets a bank-name success message or an error message. Update validates the three
 * fields, waits for any unfinished lookup, sends the account, and on success records the receipt
 * target, logs an analytics event and moves on to the summary screen with the same claim model.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Refit;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.PaymentDetail;
using Fusion.MobileHealthFund.Core.Services;

namespace Fusion.MobileHealthFund.Core.ViewModels.AddClaim
{
    public class ClaimUpdateBenefitAccountViewModel : BaseViewModel<ClaimAddPhoto>
    {
        readonly IMvxNavigationService _navigationService;
        readonly IAnalyticsService _analyticsService;

        BenefitAccount _benefitAccount;
        ClaimAddPhoto _model;

        public ClaimUpdateBenefitAccountViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

		/// <summary>
		/// On an unknown device platform the title is the generic submit-claim text; everywhere
		/// else it is the update-account text.
		/// </summary>
		public override string Title => DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Unknown ?  Resources.SubmitClaim : Resources.UpdateBenefitAccount;
        public override string Subtitle => Resources.UpdateBenefitAccount;
        /// <summary>
        /// The step list depends on the model, so the Model setter raises a change for Steps as
        /// well.
        /// </summary>
        public override string[] Steps => StepsHelper.Claim(Model.BenefitAccountRequired);
        public override int CurrentStep => 4;
        public override string ScreenName => "submit_claim_benefit_account";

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
        /// <summary>
        /// The Steps notification is raised before the Model notification so bound step indicators
        /// refresh whenever a new claim model arrives.
        /// </summary>
        public ClaimAddPhoto Model
        {
            get => _model;
            set {
                if (Equals(_model, value)) return;
                _model = value;
                RaisePropertyChanged(() => Steps);
                RaisePropertyChanged(() => Model);
            }
        }
        ContributionAccount _contributionAccount;
        public ContributionAccount ContributionAccount
        {
            get => _contributionAccount;
            private set
            {
                if (Equals(_contributionAccount, value)) return;
                _contributionAccount = value;
                RaisePropertyChanged(() => ContributionAccount);
            }
        }

        /// <summary>
        /// Each read of these properties builds a new command instance; the BSB lookup command
        /// allows overlapping runs, so a new lookup can start while an earlier one is still in
        /// flight.
        /// </summary>
        public IMvxAsyncCommand UpdateCommand => new MvxAsyncCommand(Update);
        public IMvxAsyncCommand GetBsbDetailCommand => new MvxAsyncCommand(GetBsbDetail, null, true);
        public IMvxAsyncCommand MakeSameContributionAccountCommand => new MvxAsyncCommand(MakeSameContributionAccount);

        string _ddAccountName;

        public string DDAccountName
        {
            get => _ddAccountName;
            set
            {
                if (string.Equals(_ddAccountName, value, StringComparison.Ordinal)) return;
                _ddAccountName = value;
                OnDDAccountNameChanged();
                RaisePropertyChanged();
            }
        }

        string _ddAccountBsb;

        public string DDAccountBsb
        {
            get => _ddAccountBsb;
            // The change handler runs before the property notification, so the old messages are
            // cleared and a new lookup is started before bindings see the new BSB.
            set
            {
                if (string.Equals(_ddAccountBsb, value, StringComparison.Ordinal)) return;
                _ddAccountBsb = value;
                OnDDAccountBsbChanged();
                RaisePropertyChanged();
            }
        }

        string _ddAccountNumber;

        public string DDAccountNumber
        {
            get => _ddAccountNumber;
            set
            {
                if (string.Equals(_ddAccountNumber, value, StringComparison.Ordinal)) return;
                _ddAccountNumber = value;
                OnDDAccountNumberChanged();
                RaisePropertyChanged();
            }
        }

        string _ddAccountNameErrorMessage;

        public string DDAccountNameErrorMessage
        {
            get => _ddAccountNameErrorMessage;
            set
            {
                if (string.Equals(_ddAccountNameErrorMessage, value, StringComparison.Ordinal)) return;
                _ddAccountNameErrorMessage = value;
                RaisePropertyChanged();
            }
        }

        string _ddAccountBsbErrorMessage;

        public string DDAccountBsbErrorMessage
        {
            get => _ddAccountBsbErrorMessage;
            set
            {
                if (string.Equals(_ddAccountBsbErrorMessage, value, StringComparison.Ordinal)) return;
                _ddAccountBsbErrorMessage = value;
                RaisePropertyChanged();
            }
        }

        string _ddAccountNumberErrorMessage;

        public string DDAccountNumberErrorMessage
        {
            get => _ddAccountNumberErrorMessage;
            set
            {
                if (string.Equals(_ddAccountNumberErrorMessage, value, StringComparison.Ordinal)) return;
                _ddAccountNumberErrorMessage = value;
                RaisePropertyChanged();
            }
        }

        string _ddAccountBsbSuccessMessage;

        public string DDAccountBsbSuccessMessage
        {
            get => _ddAccountBsbSuccessMessage;
            set
            {
                if (string.Equals(_ddAccountBsbSuccessMessage, value, StringComparison.Ordinal)) return;
                _ddAccountBsbSuccessMessage = value;
                RaisePropertyChanged();
            }
        }

        string _bankName;

        public string BankName
        {
            get => _bankName;
            set
            {
                if (string.Equals(_bankName, value, StringComparison.Ordinal)) return;
                _bankName = value;
                RaisePropertyChanged();
            }
        }

        bool _showMakeSameContributionLabel;

        public bool ShowMakeSameContributionLabel
        {
            get => _showMakeSameContributionLabel;
            set
            {
                if (_showMakeSameContributionLabel == value) return;
                _showMakeSameContributionLabel = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Holds the most recent BSB lookup so Update can wait for it before sending; each new
        /// six-digit BSB replaces it.
        /// </summary>
        Task<BsbDetails> _bsbDetailTask;

        public override async Task Initialize()
        {
            // The result is checked for null, and the copy option is shown only when the
            // contribution account is a bank account.
            ContributionAccount = await DataCall(DataService.GetMembershipContributionAccount);
            if (ContributionAccount != null && ContributionAccount.AccountType == AccountType.BankAccount)
            {
                ShowMakeSameContributionLabel = true;
            }
            await base.Initialize();
        }

        public override void Prepare(ClaimAddPhoto parameter)
        {
            Model = parameter;
            // A fresh BenefitAccount is created on each Prepare; its bank fields are copied into
            // the editable properties only when its update-from-contribution flag is set.
            BenefitAccount = new BenefitAccount();

            if (BenefitAccount.IsUpdateFromContributionAccount)
            {
                DDAccountName = BenefitAccount.BankAccount.AccountName;
                DDAccountBsb = BenefitAccount.BankAccount.Bsb;
                DDAccountNumber = BenefitAccount.BankAccount.AccountNumber;
            }
        }

        /// <summary>
        /// Copying the BSB first goes through its setter and so starts a lookup for the copied BSB
        /// before the name and number are filled in.
        /// </summary>
        async Task MakeSameContributionAccount()
        {
            await Task.Delay(0);
            DDAccountBsb = ContributionAccount.BankAccount.Bsb;
            DDAccountName = ContributionAccount.BankAccount.AccountName;
            DDAccountNumber = ContributionAccount.BankAccount.AccountNumber;
        }

        async Task GetBsbDetail()
        {
            // Hyphens are ignored when counting, so "123-456" becomes "123456" with six digits and
            // starts a lookup, while "12-345" clears both BSB messages instead.
            if (DDAccountBsb.Replace("-", "").Length == 6)
            {
                // The task is stored rather than awaited; its outcome reaches the screen through
                // the success and error callbacks below.
                _bsbDetailTask = DataCall(ct => DataService.GetBsbDetails(DDAccountBsb.Replace("-", ""), ct), UpdateBsbSuccessMessage, BsbErrorMessage, false);
            }
            else
            {
                DDAccountBsbSuccessMessage = string.Empty;
                DDAccountBsbErrorMessage = string.Empty;
            }
        }

        /// <summary>
        /// Both messages are reset first so that only one of them is ever shown; a reply with no
        /// bank name counts as an invalid BSB.
        /// </summary>
        Task UpdateBsbSuccessMessage(BsbDetails bsbDetails)
        {
            DDAccountBsbSuccessMessage = string.Empty;
            DDAccountBsbErrorMessage = string.Empty;
            if (bsbDetails != null && bsbDetails.Name != null)
            {
                DDAccountBsbSuccessMessage = bsbDetails.Name;
            }
            else
            {
                DDAccountBsbErrorMessage = Resources.PleaseEnterAValidBSBNumber;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// A 404 from the API means the BSB is not known and gets the invalid-BSB message; any
        /// other failure gets the general could-not-validate message.
        /// </summary>
        Task BsbErrorMessage(Exception e)
        {
            if (e is ApiException exception && exception.StatusCode == HttpStatusCode.NotFound)
            {
                DDAccountBsbErrorMessage = Resources.PleaseEnterAValidBSBNumber;
            }
            else
            {
                DDAccountBsbErrorMessage = Resources.ErrorValidatingBSB;
            }
            return Task.CompletedTask;
        }

        async Task Update()
        {
            if (Validate())
            {
                // An unfinished lookup is awaited while the busy flag is on, so the submitted
                // account reflects the latest lookup outcome.
                if (_bsbDetailTask != null && !_bsbDetailTask.IsCompleted)
                {
                    IsBusy = true;
                    await _bsbDetailTask;
                    IsBusy = false;
                }
                var updateBenefitAccount = new BenefitAccount
                {
                    BankAccount = GetUpdateBankAccount()
                };

                await DataCall(ct => DataService.UpdateMembershipBenefitAccount(updateBenefitAccount, ct), BankUpdateSuccess);
            }
        }

        /// <summary>
        /// Only the name is trimmed; BSB and account number are sent exactly as typed, including
        /// any hyphens or spaces.
        /// </summary>
        BankAccount GetUpdateBankAccount() => new BankAccount
        {
            AccountName = DDAccountName.Trim(),
            Bsb = DDAccountBsb,
            AccountNumber = DDAccountNumber
        };

        /// <summary>
        /// The account stored here is rebuilt from the current field values rather than reusing the
        /// object that was sent.
        /// </summary>
        async Task BankUpdateSuccess(UpdateBenefitAccountResponse response)
        {
            BenefitAccount.ReceiptSentTo = response.ReceiptSentTo;
            BenefitAccount.BankAccount = GetUpdateBankAccount();

            _analyticsService.LogEvent("member_updated_benefit_account", null);

            await _navigationService.Navigate<SummaryViewModel, ClaimAddPhoto>(Model);
        }

        /// <summary>
        /// Field errors are cleared as soon as the field has text; clearing the field leaves any
        /// existing error in place until Validate runs again.
        /// </summary>
        void OnDDAccountNameChanged()
        {
            if (!string.IsNullOrEmpty(DDAccountName))
            {
                DDAccountNameErrorMessage = string.Empty;
            }
        }

        /// <summary>
        /// A non-empty BSB clears both messages and starts a lookup without awaiting it;
        /// GetBsbDetail runs synchronously up to the point where it stores the lookup task.
        /// </summary>
        void OnDDAccountBsbChanged()
        {
            if (!string.IsNullOrEmpty(DDAccountBsb))
            {
                DDAccountBsbErrorMessage = string.Empty;
                DDAccountBsbSuccessMessage = string.Empty;
                GetBsbDetail();
            }
        }

        void OnDDAccountNumberChanged()
        {
            if (!string.IsNullOrEmpty(DDAccountNumber))
            {
                DDAccountNumberErrorMessage = string.Empty;
            }
        }

        /// <summary>
        /// Returns whether the form may be submitted and sets each field's error message as a side
        /// effect.
        /// </summary>
        bool Validate()
        {
            var valid = true;

            // When all three fields are blank, only the page-level error is set and the per-field
            // messages are left as they were.
            if (string.IsNullOrWhiteSpace(DDAccountName) && string.IsNullOrWhiteSpace(DDAccountBsb) && string.IsNullOrWhiteSpace(DDAccountNumber))
            {
                ErrorText = Resources.BenefitAccountDetailsCannotBeEmpty;
                return false;
            }
            // Each field is checked independently after this point, so every invalid field shows
            // its message at once instead of stopping at the first one.
            ErrorText = string.Empty;
            if (string.IsNullOrWhiteSpace(DDAccountName))
            {
                DDAccountNameErrorMessage = Resources.PleaseEnterAnAccountName;
                valid = false;
            }
            else if (DDAccountName.Any(c => Helpers.CreditCardHelper.InvalidSpecialCharacters.Contains(c)))
            {
                DDAccountNameErrorMessage = Resources.PleaseEnterAValidAccountName;
                valid = false;
            }
            else
            {
                DDAccountNameErrorMessage = string.Empty;
            }

            if (string.IsNullOrWhiteSpace(DDAccountBsb))
            {
                DDAccountBsbErrorMessage = Resources.PleaseEnterABsb;
                valid = false;
            }
            else if (!string.IsNullOrWhiteSpace(DDAccountBsb) && DDAccountBsb.Replace("-", "").Length != 6)
            {
                DDAccountBsbErrorMessage = Resources.PleaseEnterAValidBSBNumber;
                valid = false;
            }
            else
            {
                DDAccountBsbErrorMessage = string.Empty;
            }

            if (string.IsNullOrWhiteSpace(DDAccountNumber))
            {
                DDAccountNumberErrorMessage = Resources.PleaseEnterAnAccountNumber;
                valid = false;
            }
            else if (DDAccountNumber.Replace(" ", "").Length > 9)
            {
                DDAccountNumberErrorMessage = Resources.AccountNumberHasToBeBetween;
                valid = false;
            }
            else if (!DDAccountNumber.Replace(" ", "").All(c => char.IsDigit(c)))
            {
                DDAccountNumberErrorMessage = Resources.PleaseEnterAValidAccountNumber;
                valid = false;
            }
            else
            {
                DDAccountNumberErrorMessage = string.Empty;
            }

            // Submission also needs a completed, successful BSB lookup; with no success message
            // the form is invalid, but no field message is set here.
            if (string.IsNullOrWhiteSpace(DDAccountBsbSuccessMessage))
            {
                valid = false;
            }

            return valid;
        }
    }
}
