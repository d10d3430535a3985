/*
 * Shows the member's benefit bank account, decides whether the current person may edit it, and
 * after an edit offers to copy the new bank details into the contribution account. Initialize runs
 * LoadData as a busy data call, then starts a background fetch of the contribution account.
 * LoadData fetches the benefit account and the membership, sets the empty-account message and sets
 * CanEdit from the person record. EditBenefitAccountDetails opens the update screen and passes any
 * result to AlsoUpdateContributionAccount. That method asks CanShowUpdateContributionAccountDialog
 * whether to prompt the user before opening the contribution update screen.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.PaymentDetail;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    public class BenefitAccountViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        private BenefitAccount _benefitAccount;
        private bool _canEdit;
        private bool _showMessage;
        private string _message;
        private string _informationTitle;
        private string _informationMessage;

        public BenefitAccountViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.BenefitAccount;
        public override string Subtitle => Resources.AccountDetails;

        public override string ScreenName => "benefit_account";

        /// <summary>
        /// Each bindable property has a private setter that returns early on an equal value, so
        /// reloading identical data raises no change notification.
        /// </summary>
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

        public bool CanEdit
        {
            get => _canEdit;
            private set
            {
                if (_canEdit == value)
                {
                    return;
                }

                _canEdit = value;
                RaisePropertyChanged(() => CanEdit);
            }
        }

        public bool ShowMessage
        {
            get => _showMessage;
            private set
            {
                if (_showMessage == value)
                {
                    return;
                }

                _showMessage = value;
                RaisePropertyChanged(() => ShowMessage);
            }
        }

        public string Message
        {
            get => _message;
            private set
            {
                if (String.Equals(_message, value))
                {
                    return;
                }

                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        public string InformationTitle
        {
            get => _informationTitle;
            private set
            {
                if (string.Equals(_informationTitle, value))
                    return;

                _informationTitle = value;
                RaisePropertyChanged(() => InformationTitle);
            }
        }

        public string InformationMessage
        {
            get => _informationMessage;
            private set
            {
                if (string.Equals(_informationMessage, value))
                    return;

                _informationMessage = value;
                RaisePropertyChanged(() => InformationMessage);
            }
        }

        /// <summary>
        /// A new command wrapping EditBenefitAccountDetails is built on every read of this
        /// property.
        /// </summary>
        public IMvxAsyncCommand EditPaymentDetailsCommand => new MvxAsyncCommand(EditBenefitAccountDetails);

        /// <summary>
        /// The base setup is awaited before loading. The contribution account fetch starts only
        /// after LoadData finishes, and it is not awaited here.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            await DataCall(LoadData, setBusy: true);

            BackgroundDataCall(DataService.GetMembershipContributionAccount);
        }

        private async Task LoadData(CancellationToken cancellationToken)
        {
            // Either fetch may return null, and the checks below use null-conditional access to
            // allow for that.
            BenefitAccount = await DataCall(DataService.GetMembershipBenefitAccount);

            var membership = await DataCall(DataService.GetMembership);

            CanEdit = BenefitAccount != null;

            // The message appears only when name, BSB and account number are all blank. A null
            // account or null BankAccount counts as blank, so the message also shows when nothing
            // was loaded. ShowMessage is never set back to false here.
            if (String.IsNullOrWhiteSpace(BenefitAccount?.BankAccount?.AccountName) &&
                String.IsNullOrWhiteSpace(BenefitAccount?.BankAccount?.Bsb) &&
                String.IsNullOrWhiteSpace(BenefitAccount?.BankAccount?.AccountNumber))
            {
                ShowMessage = true;
                Message = Resources.YouCurrentlyDoNoHaveABenefitAccountSetUp;
            }

            int personId = await UserSettings.GetPersonId();
            var person = membership?.People?.FirstOrDefault(p => p.PersonId == personId);

            // This value replaces the one set above. A person who is not the policy holder but is
            // a dependant gets false, and so does a person whose id is not in the membership. A
            // policy holder always gets true.
            var canEdit = person != null && (person.IsPolicyHolder || !person.IsDependant);

            CanEdit = canEdit;
        }

        private async Task EditBenefitAccountDetails()
        {
            // The current account is passed to the update screen, which returns an edited account.
            // A null result leaves the screen unchanged.
            var resultBenefitAccount = await _navigationService.Navigate<UpdateBenefitAccountViewModel, BenefitAccount, BenefitAccount>(BenefitAccount);
            if (resultBenefitAccount != null)
            {
                _analyticsService.LogEvent("member_updated_benefit_account");
                BenefitAccount = resultBenefitAccount;

                // Only the first receipt address is used, so a list of two addresses shows just
                // the first one in the success text.
                if (resultBenefitAccount.ReceiptSentTo != null && resultBenefitAccount.ReceiptSentTo.Count > 0)
                {
                    SuccessText = string.Format(Resources.BenefitAccountDetailsUpdatedPlusRecepit, resultBenefitAccount.ReceiptSentTo.First());
                }
                else
                {
                    SuccessText = Resources.BenefitAccountDetailsUpdatedSuccessfully;
                }

                // This runs after SuccessText is set, so a completed contribution update replaces
                // the benefit success text.
                await AlsoUpdateContributionAccount(resultBenefitAccount);
            }
        }

        private async Task AlsoUpdateContributionAccount(BenefitAccount editedBenefitAccount)
        {
            // The contribution account is fetched again rather than taken from the background call
            // in Initialize. If it comes back null, no dialog is shown.
            ContributionAccount actualContributionAccount = await DataCall(DataService.GetMembershipContributionAccount);

            if (actualContributionAccount != null && CanShowUpdateContributionAccountDialog(actualContributionAccount, editedBenefitAccount.BankAccount))
            {
                // On Android the confirm dialog has no title, while other platforms show one.
                var confirmConfig = new ConfirmConfig
                {
                    Title = DeviceInfo.Platform == DevicePlatform.Android ? null : Resources.UpdateContributionAccount,
                    Message = Resources.WouldYouAlsoLikeToUpdateYourContributionAccount,
                    CancelText = Resources.No,
                    OkText = Resources.Yes
                };

                if (await UserDialogs.ConfirmAsync(confirmConfig))
                {
                    // The new contribution account is prefilled with the edited benefit bank
                    // details and flagged as passed from the benefit account.
                    var contributionAccount = new ContributionAccount
                    {
                        AccountType = AccountType.BankAccount,
                        BankAccount = editedBenefitAccount.BankAccount,
                        IsPassFromBenefitAccount = true
                    };

                    var resultContributionAccount = await _navigationService.Navigate<UpdateContributionAccountViewModel, ContributionAccount, ContributionAccount>(contributionAccount);
                    if (resultContributionAccount != null)
                    {
                        if (resultContributionAccount.ReceiptSentTo != null && resultContributionAccount.ReceiptSentTo.Count > 0)
                        {
                            SuccessText = string.Format(Resources.ContributionAccountDetailsUpdatedPlusRecepit,
                                resultContributionAccount.ReceiptSentTo.First());
                        }
                        else
                        {
                            SuccessText = Resources.ContributionAccountDetailsUpdatedSuccessfully;
                        }

                        // Fetched again, then patched with what the edit returned, unless the fetch failed.
                        // Exactly one of BankAccount and CreditCard is set, matching AccountType.
                        var actualContributionAccounts = await DataCall(DataService.GetMembershipContributionAccount);

                        if (resultContributionAccount.AccountType == AccountType.BankAccount)
                        {
                            actualContributionAccounts?.BankAccount = resultContributionAccount.BankAccount;
                            actualContributionAccounts?.AccountType = AccountType.BankAccount;
                            actualContributionAccounts?.CreditCard = null;
                        }
                        else
                        {
                            actualContributionAccounts?.CreditCard = resultContributionAccount.CreditCard;
                            actualContributionAccounts?.AccountType = AccountType.CreditCard;
                            actualContributionAccounts?.BankAccount = null;
                        }

                        // Title and message are either both set from the result or both cleared.
                        // The user cache is cleared only when the result carries an information
                        // message.
                        if (!string.IsNullOrWhiteSpace(resultContributionAccount?.Information?.Message))
                        {
                            InformationTitle = resultContributionAccount.Information.Title;
                            InformationMessage = resultContributionAccount.Information.Message;
                            DataService.ClearUserCache();
                        }
                        else
                        {
                            InformationTitle = string.Empty;
                            InformationMessage = string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether to offer the contribution update. It returns false when CanUpdate is
        /// false. For a bank account it returns true when no bank details are stored or any field
        /// differs; for example, the same name and BSB with a different account number gives true.
        /// It returns true for credit card or invoice accounts and false for any other account
        /// type.
        /// </summary>
        private bool CanShowUpdateContributionAccountDialog(
            ContributionAccount contributionAccount,
            BankAccount bankAccount)
        {
            if (contributionAccount.CanUpdate == false) return false;

            if (contributionAccount.AccountType == AccountType.BankAccount)
            {
                if (contributionAccount.BankAccount == null) return true;

                // String.Equals here is ordinal and case-sensitive, and two nulls compare equal,
                // so a change only in letter case still counts as different.
                if (String.Equals(contributionAccount.BankAccount.AccountName, bankAccount.AccountName)
                    && String.Equals(contributionAccount.BankAccount.Bsb, bankAccount.Bsb)
                    && String.Equals(contributionAccount.BankAccount.AccountNumber, bankAccount.AccountNumber))
                    return false;

                return true;
            }

            if (contributionAccount.AccountType == AccountType.CreditCard ||
                contributionAccount.AccountType == AccountType.Invoice)
                return true;

            return false;
        }
    }
}
