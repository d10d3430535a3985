/*
 * Edits the bank account that benefits are paid into. Prepare stores the account passed in and can
 * prefill the fields from it, and Initialize loads the contribution account so its bank details
 * can be copied in. Each change to the BSB clears the BSB messages and starts a lookup whose task
 * is kept in _bsbDetailTask. Validate and Update wait on that task so the bank name or error is
 * final before anything is sent. After a successful update, the receipt target and the entered
 * details are written onto the original account, which is returned when the view model closes.
 */
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.PaymentDetail;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Refit;
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    public class UpdateBenefitAccountViewModel : BaseViewModel<BenefitAccount, BenefitAccount>
    {
        IMvxNavigationService _navigationService;
        readonly IAnalyticsService _analyticsService;

        BenefitAccount _benefitAccount;
        ContributionAccount _contributionAccount;
        /// <summary>
        /// Holds the most recently started BSB lookup, so Validate and Update can wait on the same
        /// call that is driving the BSB messages; it stays null until a six-digit BSB has been
        /// looked up.
        /// </summary>
        Task<BsbDetails> _bsbDetailTask;

        string _ddAccountName;
        string _ddAccountBsb;
        string _ddAccountNumber;
        string _ddAccountNameErrorMessage;
        string _ddAccountBsbErrorMessage;
        string _ddAccountNumberErrorMessage;
        string _ddAccountBsbSuccessMessage;
        string _bankName;
        bool _showMakeSameContributionLabel;
        #region Constructors
        public UpdateBenefitAccountViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }
        public override string Title => Resources.UpdateBenefitAccount;
        public override string ScreenName => "member_updates_contribution_account";
        #endregion
        #region Properties
        public BenefitAccount BenefitAccount
        {
            get => _benefitAccount;
            private set
            {
                if (Equals(_benefitAccount, value))
                {
                    return;
                }
                _benefitAccount = value;
                RaisePropertyChanged(() => BenefitAccount);
            }
        }
        public ContributionAccount ContributionAccount
        {
            get => _contributionAccount;
            private set
            {
                if (Equals(_contributionAccount, value))
                {
                    return;
                }
                _contributionAccount = value;
                RaisePropertyChanged(() => ContributionAccount);
            }
        }
        #endregion
        #region ICommands
        public IMvxAsyncCommand UpdateCommand => new MvxAsyncCommand(Update);
        /// <summary>
        /// Concurrent runs are allowed, so a new lookup can start while an earlier one is still
        /// pending; only the latest one is kept in _bsbDetailTask.
        /// </summary>
        public IMvxAsyncCommand GetBsbDetailCommand => new MvxAsyncCommand(GetBsbDetail, allowConcurrentExecutions: true);
        public IMvxAsyncCommand MakeSameContributionAccountCommand => new MvxAsyncCommand(MakeSameContributionAccount);

        #endregion
        #region Visual properties
        public string DDAccountName
        {
            get => _ddAccountName;
            // The change hook runs before the change notification, so a cleared error message is
            // already in place when the UI reacts to the new value.
            set
            {
                if (string.Equals(_ddAccountName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ddAccountName = value;
                OnDDAccountNameChanged();
                RaisePropertyChanged(() => DDAccountName);
            }
        }
        public string DDAccountBsb
        {
            get => _ddAccountBsb;
            // Any assignment, including those from Prepare and MakeSameContributionAccount, goes
            // through OnDDAccountBsbChanged and so starts a BSB lookup.
            set
            {
                if (string.Equals(_ddAccountBsb, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ddAccountBsb = value;
                OnDDAccountBsbChanged();
                RaisePropertyChanged(() => DDAccountBsb);
            }
        }
        public string DDAccountNumber
        {
            get => _ddAccountNumber;
            set
            {
                if (string.Equals(_ddAccountNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ddAccountNumber = value;
                OnDDAccountNumberChanged();
                RaisePropertyChanged(() => DDAccountNumber);
            }
        }
        public string DDAccountNameErrorMessage
        {
            get => _ddAccountNameErrorMessage;
            set
            {
                if (string.Equals(_ddAccountNameErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ddAccountNameErrorMessage = value;
                RaisePropertyChanged(() => DDAccountNameErrorMessage);
            }
        }
        public string DDAccountBsbErrorMessage
        {
            get => _ddAccountBsbErrorMessage;
            set
            {
                if (string.Equals(_ddAccountBsbErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ddAccountBsbErrorMessage = value;
                RaisePropertyChanged(() => DDAccountBsbErrorMessage);
            }
        }
        public string DDAccountNumberErrorMessage
        {
            get => _ddAccountNumberErrorMessage;
            set
            {
                if (string.Equals(_ddAccountNumberErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ddAccountNumberErrorMessage = value;
                RaisePropertyChanged(() => DDAccountNumberErrorMessage);
            }
        }
        public string DDAccountBsbSuccessMessage
        {
            get => _ddAccountBsbSuccessMessage;
            set
            {
                if (string.Equals(_ddAccountBsbSuccessMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ddAccountBsbSuccessMessage = value;
                RaisePropertyChanged(() => DDAccountBsbSuccessMessage);
            }
        }
        public string BankName
        {
            get => _bankName;
            set
            {
                if (string.Equals(_bankName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _bankName = value;
                RaisePropertyChanged(() => BankName);
            }
        }
        public bool ShowMakeSameContributionLabel
        {
            get => _showMakeSameContributionLabel;
            set
            {
                if (_showMakeSameContributionLabel == value)
                {
                    return;
                }
                _showMakeSameContributionLabel = value;
                RaisePropertyChanged(() => ShowMakeSameContributionLabel);
            }
        }
        #endregion

        #region IMvxViewModel Implementation
        public override async Task Initialize()
        {
            // The result may be null and is checked below; the label is shown only for a bank-type
            // contribution account with bank details, which MakeSameContributionAccount then reads
            // without its own null checks.
            ContributionAccount = await DataCall(DataService.GetMembershipContributionAccount);

            if(ContributionAccount != null
                && ContributionAccount.AccountType == AccountType.BankAccount
                && ContributionAccount.BankAccount != null)
            {
                ShowMakeSameContributionLabel = true;
            }

            await base.Initialize();
        }
        public override void Prepare(BenefitAccount parameter)
        {
            // A null parameter becomes an empty account, so BenefitAccount is never null when
            // BankUpdateSuccess writes to it.
            BenefitAccount = parameter ?? new BenefitAccount();
            // Prefilling uses the property setters, so setting the BSB here also clears messages
            // and starts its lookup.
            if (BenefitAccount.IsUpdateFromContributionAccount)
            {
                DDAccountName = BenefitAccount.BankAccount.AccountName;
                DDAccountBsb = BenefitAccount.BankAccount.Bsb;
                DDAccountNumber = BenefitAccount.BankAccount.AccountNumber;
            }
        }

        async Task MakeSameContributionAccount()
        {
            // The BSB is set first, so its lookup is already running while the name and number are
            // copied.
            DDAccountBsb = ContributionAccount.BankAccount.Bsb;
            DDAccountName = ContributionAccount.BankAccount.AccountName;
            DDAccountNumber = ContributionAccount.BankAccount.AccountNumber;
            await Task.CompletedTask;
        }
        private async Task GetBsbDetail()
        {
            // Dashes are stripped before the length check, e.g. "123-456" becomes "123456" (6
            // characters) and is looked up, while "123-45" (5) only clears both messages and
            // leaves _bsbDetailTask unchanged.
            var bsbNumber = DDAccountBsb.Replace("-", "");
            if (bsbNumber.Length != 6)
            {
                DDAccountBsbSuccessMessage = string.Empty;
                DDAccountBsbErrorMessage = string.Empty;
                return;
            }
            // The task is stored before it is awaited, so Validate and Update can wait on the same
            // call; results go to UpdateBsbSuccessMessage and failures to BsbErrorMessage.
            _bsbDetailTask = DataCall(ct => DataService.GetBsbDetails(DDAccountBsb.Replace("-", ""), ct), UpdateBsbSuccessMessage, BsbErrorMessage, false);
            await _bsbDetailTask;
        }
        private Task UpdateBsbSuccessMessage(BsbDetails bsbDetails)
        {
            DDAccountBsbSuccessMessage = string.Empty;
            DDAccountBsbErrorMessage = string.Empty;

            // A response with no Name counts as an invalid BSB, so the success message is set only
            // when a bank name comes back.
            if (bsbDetails?.Name != null)
            {
                DDAccountBsbSuccessMessage = bsbDetails.Name;
            }
            else
            {
                DDAccountBsbErrorMessage = Resources.PleaseEnterAValidBSBNumber;
            }

            return Task.CompletedTask;
        }
        private Task BsbErrorMessage(Exception e)
        {
            // A Refit 404 means the BSB is unknown, while any other failure gets the generic
            // validation error, so the user can tell a bad number from a failed check.
            if (e is ApiException ae && ae.StatusCode == HttpStatusCode.NotFound)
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
            // Validate has already waited in its BSB branch; this second wait covers a lookup that
            // is still running afterwards, with IsBusy set meanwhile.
            if (await Validate())
            {
                if (_bsbDetailTask != null && !_bsbDetailTask.IsCompleted)
                {
                    IsBusy = true;
                    await _bsbDetailTask;
                    IsBusy = false;
                }

                // A fresh object carries only the bank details to the service; the caller's
                // BenefitAccount is changed only after the update succeeds.
                var updateBenefitAccount = new BenefitAccount();
                updateBenefitAccount.BankAccount = GetUpdateBankAccount();

                await DataCall(ct => DataService.UpdateMembershipBenefitAccount(updateBenefitAccount, ct), BankUpdateSuccess);
            }
        }
        BankAccount GetUpdateBankAccount()
        {
            // Only the name is trimmed; the BSB and number are sent as entered, with any dashes or
            // spaces kept.
            return new BankAccount
            {
                AccountName = DDAccountName.Trim(),
                Bsb = DDAccountBsb,
                AccountNumber = DDAccountNumber
            };
        }
        async Task BankUpdateSuccess(UpdateBenefitAccountResponse response)
        {
            // The passed-in account gets the receipt target from the response and the same bank
            // details that were sent, then is handed back through Close as the result.
            BenefitAccount.ReceiptSentTo = response.ReceiptSentTo;
            BenefitAccount.BankAccount = GetUpdateBankAccount();

            await _navigationService.Close(this, BenefitAccount);
        }
        void OnDDAccountNameChanged()
        {
            // Errors clear only for non-empty input, so erasing the field leaves any earlier error
            // visible.
            if (!string.IsNullOrEmpty(DDAccountName))
            {
                DDAccountNameErrorMessage = string.Empty;
            }
        }
        void OnDDAccountBsbChanged()
        {
            // An empty BSB starts no lookup and leaves the old messages in place.
            if (!string.IsNullOrEmpty(DDAccountBsb))
            {
                DDAccountBsbErrorMessage = string.Empty;
                DDAccountBsbSuccessMessage = string.Empty;
#pragma warning disable 4014
                // Not awaited on purpose; warning 4014 is suppressed because the running call is
                // tracked through _bsbDetailTask.
                GetBsbDetail();
#pragma warning restore 4014
            }
        }
        void OnDDAccountNumberChanged()
        {
            if (!string.IsNullOrEmpty(DDAccountNumber))
            {
                DDAccountNumberErrorMessage = string.Empty;
            }
        }
        private async Task<bool> Validate()
        {
            var isValid = true;

            // When all three fields are blank, one page-level ErrorText is shown and the method
            // returns early, leaving the field messages as they were.
            if (string.IsNullOrWhiteSpace(DDAccountName) && string.IsNullOrWhiteSpace(DDAccountBsb) && string.IsNullOrWhiteSpace(DDAccountNumber))
            {
                ErrorText = Resources.BenefitAccountDetailsCannotBeEmpty;
                return false;
            }

            ErrorText = string.Empty;
            // The name is matched after trimming against the shared pattern with a two-second
            // timeout, past which Regex throws RegexMatchTimeoutException.
            if (string.IsNullOrWhiteSpace(DDAccountName))
            {
                DDAccountNameErrorMessage = Resources.PleaseEnterAnAccountName;
                isValid = false;
            }
            else if (!Regex.IsMatch(DDAccountName.Trim(), Helpers.RegexHelper.BankAccountNamePattern, RegexOptions.None, TimeSpan.FromSeconds(2)))
            {
                DDAccountNameErrorMessage = Resources.PleaseEnterAValidAccountName;
                isValid = false;
            }
            else
            {
                DDAccountNameErrorMessage = string.Empty;
            }

            if (string.IsNullOrWhiteSpace(DDAccountBsb))
            {
                DDAccountBsbErrorMessage = Resources.PleaseEnterABsb;
                isValid = false;
            }
            else if (!string.IsNullOrWhiteSpace(DDAccountBsb) && DDAccountBsb.Replace("-", "").Length != 6)
            {
                DDAccountBsbErrorMessage = Resources.PleaseEnterAValidBSBNumber;
                isValid = false;
            }
            else if (_bsbDetailTask != null)
            {
                // Waiting here makes the lookup's error message final before it is read; a BSB
                // that was never looked up skips this branch.
                IsBusy = true;
                await _bsbDetailTask;
                IsBusy = false;
                if (!string.IsNullOrWhiteSpace(DDAccountBsbErrorMessage))
                    isValid = false;
            }

            if (string.IsNullOrWhiteSpace(DDAccountNumber))
            {
                DDAccountNumberErrorMessage = Resources.PleaseEnterAnAccountNumber;

                isValid = false;
            }
            else if (DDAccountNumber.Replace(" ", "").Length > 9)
            {
                DDAccountNumberErrorMessage = Resources.AccountNumberHasToBeBetween;
                isValid = false;
            }
            else if (!DDAccountNumber.Replace(" ", "").All(c => char.IsDigit(c)))
            {
                DDAccountNumberErrorMessage = Resources.PleaseEnterAValidAccountNumber;
                isValid = false;
            }
            else
            {
                DDAccountNumberErrorMessage = string.Empty;
            }

            // A lookup must have returned a bank name; without one the form is invalid even when
            // no field shows an error, such as when no lookup has run.
            if (string.IsNullOrWhiteSpace(DDAccountBsbSuccessMessage))
            {
                isValid = false;
            }

            return isValid;
        }
        #endregion
    }
}
