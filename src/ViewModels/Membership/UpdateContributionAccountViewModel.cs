/*
 * Drives the screen where a member changes the account their contributions are drawn from: a
 * credit card, or a bank account for direct debit. MvvmCross calls Prepare before Initialize:
 * Prepare seeds the form from the passed ContributionAccount, and Initialize loads the benefit
 * account and starts a BSB lookup. Field setters run live checks, and each complete BSB starts a
 * lookup whose task is kept so Validate can await it. Update validates, sends the credit card or
 * bank request, may ask the member to confirm a server AcceptMessage and then rerun itself with
 * acceptance, and closes the screen with the updated ContributionAccount. When
 * UITestHelper.IsFakeSubmit is set, the service calls become short fake delays and validation
 * always passes.
 */
using Acr.UserDialogs;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.PaymentDetail;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Plugin.PayCards;
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Refit;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    /// <summary>
    /// Takes a ContributionAccount as its navigation parameter and returns one as its result, the
    /// updated copy built in Update or BankUpdateSuccess.
    /// </summary>
    public class UpdateContributionAccountViewModel : BaseViewModel<ContributionAccount, ContributionAccount>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Passed to CreditCardHelper.ScanCard when the member scans a card with the camera.
        /// </summary>
        private readonly IPayCardsRecognizerService _payCardsRecognizerService;

        public UpdateContributionAccountViewModel(IBvmConstructor bvmConstructor, IPayCardsRecognizerService payCardsRecognizerService) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
            _payCardsRecognizerService = payCardsRecognizerService;
        }

        public override string Title => Resources.UpdateContributionAccount;
        public override string ScreenName => "member_updates_contribution_account";

        /// <summary>
        /// Backs ContributionAccount. Prepare assigns a fresh object holding only the incoming
        /// AccountType, and the success paths fill it in before it is returned through Close.
        /// </summary>
        ContributionAccount _getContributionAccount;
        public ContributionAccount ContributionAccount
        {
            get => _getContributionAccount;
            private set
            {
                // Skips the change notification when the same value is assigned again.
                if (Equals(_getContributionAccount, value))
                {
                    return;
                }

                _getContributionAccount = value;
                RaisePropertyChanged(nameof(ContributionAccount));
            }
        }

        BenefitAccount _benefitAccount;
        public BenefitAccount BenefitAccount {
            get => _benefitAccount;
            private set
            {
                if (Equals(_benefitAccount, value))
                {
                    return;
                }

                _benefitAccount = value;
                RaisePropertyChanged(nameof(BenefitAccount));
            }
        }

        /// <summary>
        /// Derived from CurrentAccountType, so the CurrentAccountType setter raises a change for
        /// this property too. It is null for every account type except CreditCard.
        /// </summary>
        public string Disclaimer => CurrentAccountType == AccountType.CreditCard ? Resources.ContributionCreditCardUpdateDisclaimer : null;

        /// <summary>
        /// Each property read builds a new command. This one always starts Update with hasAccepted
        /// false; only the confirm dialogs call Update(true).
        /// </summary>
        public IMvxAsyncCommand UpdateCommand => new MvxAsyncCommand(() => Update());

        public IMvxAsyncCommand ScanCommand => new MvxAsyncCommand(ScanCard);

        public IMvxAsyncCommand MakeSameBenefitAccountCommand => new MvxAsyncCommand(MakeSameBenefitAccount);

        /// <summary>
        /// A null argument toggles the current choice, and true or false sets it directly.
        /// </summary>
        public IMvxCommand<bool?> AlsoUpdateBenefitAccountCommand => new MvxCommand<bool?>(AlsoUpdateBenefitAccount);

        public IMvxCommand<bool?> AcceptTermsCommand => new MvxCommand<bool?>(AcceptTerms);

        /// <summary>
        /// Hands AnalyticsAsyncCommand the analytics service and an event name together with the
        /// action that opens the terms page.
        /// </summary>
        public IMvxAsyncCommand ViewTermsAndConditionsCommand => new AnalyticsAsyncCommand(AnalyticsService, "direct_debit_terms_conditions_pressed", ViewDirectDebitTermsAndConditions);

        /// <summary>
        /// The third argument lets the lookup run again while an earlier run is still executing.
        /// </summary>
        public IMvxAsyncCommand GetBsbDetailCommand => new MvxAsyncCommand(GetBsbDetail, null, true); 

        private string _bankName;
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
                RaisePropertyChanged(nameof(BankName));
            }
        }

        private bool _hasAcceptedUpdateBenefitAccount;
        public bool HasAcceptedUpdateBenefitAccount
        {
            get => _hasAcceptedUpdateBenefitAccount;
            set
            {
                if (_hasAcceptedUpdateBenefitAccount == value)
                {
                    return;
                }

                _hasAcceptedUpdateBenefitAccount = value;
                // Also raises a change for the command property, so views bound to that command
                // re-read it along with the flag.
                RaisePropertyChanged(nameof(AlsoUpdateBenefitAccountCommand));
                RaisePropertyChanged(nameof(HasAcceptedUpdateBenefitAccount));
            }
        }

        private bool _hasAcceptedTerms;
        public bool HasAcceptedTerms
        {
            get => _hasAcceptedTerms;
            set
            {
                if (_hasAcceptedTerms == value)
                {
                    return;
                }

                _hasAcceptedTerms = value;
                RaisePropertyChanged(nameof(AcceptTermsCommand));
                RaisePropertyChanged(nameof(HasAcceptedTerms));
            }
        }

        private bool _showMakeSameBenefitLabel;
        public bool ShowMakeSameBenefitLabel
        {
            get => _showMakeSameBenefitLabel;
            set
            {
                if (_showMakeSameBenefitLabel == value)
                {
                    return;
                }

                _showMakeSameBenefitLabel = value;
                RaisePropertyChanged(nameof(ShowMakeSameBenefitLabel));
            }
        }

        private bool _showPleaseReadTermConditionErrror;
        public bool ShowPleaseReadTermConditionErrror
        {
            get => _showPleaseReadTermConditionErrror;
            set
            {
                if (_showPleaseReadTermConditionErrror == value)
                {
                    return;
                }

                _showPleaseReadTermConditionErrror = value;
                RaisePropertyChanged(nameof(ShowPleaseReadTermConditionErrror));
            }
        }

        private bool _showYouMustAgreeTermConditionErrror;
        public bool ShowYouMustAgreeTermConditionErrror
        {
            get => _showYouMustAgreeTermConditionErrror;
            set
            {
                if (_showYouMustAgreeTermConditionErrror == value)
                {
                    return;
                }

                _showYouMustAgreeTermConditionErrror = value;
                RaisePropertyChanged(nameof(ShowYouMustAgreeTermConditionErrror));
            }
        }

        private bool _termConditionLinkClicked;
        /// <summary>
        /// Private and raises no notification. It only gates AcceptTerms and becomes true once the
        /// direct debit terms page has been opened, or under fake submit.
        /// </summary>
        private bool TermConditionLinkClicked
        {
            get => _termConditionLinkClicked;
            set
            {
                if (_termConditionLinkClicked == value)
                {
                    return;
                }

                _termConditionLinkClicked = value;
            }
        }

        /// <summary>
        /// A constant true; nothing in this class changes it.
        /// </summary>
        public bool AllowCreditCardContributionAccountUpdates => true;

        private string _creditCardHolderName;
        public string CreditCardHolderName
        {
            get => _creditCardHolderName;
            set
            {
                if (string.Equals(_creditCardHolderName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _creditCardHolderName = value;
                // The live check runs before the value change is raised, so the error text is
                // already updated when bound views react.
                OnCreditCardHolderNameChanged();
                RaisePropertyChanged(nameof(CreditCardHolderName));
            }
        }

        private string _creditCardNumber;
        public string CreditCardNumber
        {
            get => _creditCardNumber;
            set
            {
                if (string.Equals(_creditCardNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                _creditCardNumber = value;
                OnCreditCardNumberChanged();
                RaisePropertyChanged(nameof(CreditCardNumber));
            }
        }

        private string _creditCardExpiryDate;
        public string CreditCardExpiryDate
        {
            get => _creditCardExpiryDate;
            set
            {
                if (string.Equals(_creditCardExpiryDate, value, StringComparison.Ordinal))
                {
                    return;
                }

                _creditCardExpiryDate = value;
                OnCreditCardExpiryDateChanged();
                RaisePropertyChanged(nameof(CreditCardExpiryDate));
            }
        }

        private string _creditCardHolderNameErrorMessage;
        public string CreditCardHolderNameErrorMessage
        {
            get => _creditCardHolderNameErrorMessage;
            set
            {
                if (string.Equals(_creditCardHolderNameErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _creditCardHolderNameErrorMessage = value;
                RaisePropertyChanged(nameof(CreditCardHolderNameErrorMessage));
            }    
        }

        private string _creditCardNumberErrorMessage;
        public string CreditCardNumberErrorMessage
        {
            get => _creditCardNumberErrorMessage;
            set
            {
                if (string.Equals(_creditCardNumberErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _creditCardNumberErrorMessage = value;
                RaisePropertyChanged(nameof(CreditCardNumberErrorMessage));
            }
        }

        private string _creditCardExpiryDateErrorMessage;
        public string CreditCardExpiryDateErrorMessage
        {
            get => _creditCardExpiryDateErrorMessage;
            set
            {
                if (string.Equals(_creditCardExpiryDateErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _creditCardExpiryDateErrorMessage = value;
                RaisePropertyChanged(nameof(CreditCardExpiryDateErrorMessage));
            }
        }

        private string _dDAccountName;
        public string DDAccountName
        {
            get => _dDAccountName;
            set
            {
                if (string.Equals(_dDAccountName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _dDAccountName = value;
                OnDDAccountNameChanged();
                RaisePropertyChanged(nameof(DDAccountName));
            }
        }

        private string _dDAccountBsb;
        public string DDAccountBsb
        {
            get => _dDAccountBsb;
            set
            {
                if (string.Equals(_dDAccountBsb, value, StringComparison.Ordinal))
                {
                    return;
                }

                _dDAccountBsb = value;
                OnDDAccountBsbChanged();
                RaisePropertyChanged(nameof(DDAccountBsb));
            }
        }

        private string _dDAccountNumber;
        public string DDAccountNumber
        {
            get => _dDAccountNumber;
            set
            {
                if (string.Equals(_dDAccountNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                _dDAccountNumber = value;
                OnDDAccountNumberChanged();
                RaisePropertyChanged(nameof(DDAccountNumber));
            }
        }

        private string _dDAccountNameErrorMessage;
        public string DDAccountNameErrorMessage
        {
            get => _dDAccountNameErrorMessage;
            set
            {
                if (string.Equals(_dDAccountNameErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _dDAccountNameErrorMessage = value;
                RaisePropertyChanged(nameof(DDAccountNameErrorMessage));
            }
        }

        private string _dDAccountBsbErrorMessage;
        public string DDAccountBsbErrorMessage
        {
            get => _dDAccountBsbErrorMessage;
            set
            {
                if (string.Equals(_dDAccountBsbErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _dDAccountBsbErrorMessage = value;
                RaisePropertyChanged(nameof(DDAccountBsbErrorMessage));
            }
        }

        private string _dDAccountNumberErrorMessage;
        public string DDAccountNumberErrorMessage
        {
            get => _dDAccountNumberErrorMessage;
            set
            {
                if (string.Equals(_dDAccountNumberErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _dDAccountNumberErrorMessage = value;
                RaisePropertyChanged(nameof(DDAccountNumberErrorMessage));
            }
        }

        private string _dDAccountBsbSuccessMessage;
        public string DDAccountBsbSuccessMessage
        {
            get => _dDAccountBsbSuccessMessage;
            set
            {
                if (string.Equals(_dDAccountBsbSuccessMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _dDAccountBsbSuccessMessage = value;
                RaisePropertyChanged(nameof(DDAccountBsbSuccessMessage));
            }
        }

        /// <summary>
        /// Set from the card number on every change by OnCreditCardNumberChanged.
        /// </summary>
        private EntryIconType _creditCardType;
        public EntryIconType CreditCardType
        {
            get => _creditCardType;
            set
            {
                if (_creditCardType == value)
                {
                    return;
                }

                _creditCardType = value;
                RaisePropertyChanged(nameof(CreditCardType));
            }
        }


        private AccountType _accountType;
        public AccountType CurrentAccountType
        {
            get => _accountType;
            set
            {
                if (_accountType == value)
                {
                    return;
                }

                _accountType = value;
                RaisePropertyChanged(nameof(Disclaimer));
                RaisePropertyChanged(nameof(CurrentAccountType));

                // Reads ContributionAccount, so ContributionAccount must be set before this setter
                // runs; Prepare assigns it first. A type change hides the "also update benefit"
                // tick box unless ContributionAccount is flagged as passed from the benefit
                // account.
                if(!ContributionAccount.IsPassFromBenefitAccount)
                {
                    ShowAlsoUpdateBenefitTickBox = false;
                }
            }
        }

        private bool _showAlsoUpdateBenefitTickBox;
        public bool ShowAlsoUpdateBenefitTickBox
        {
            get => _showAlsoUpdateBenefitTickBox;
            set
            {
                if (_showAlsoUpdateBenefitTickBox == value)
                {
                    return;
                }

                _showAlsoUpdateBenefitTickBox = value;
                RaisePropertyChanged(nameof(ShowAlsoUpdateBenefitTickBox));
            }
        }

        public override async Task Initialize()
        {
            // Loads the benefit account first so the "make same as benefit account" label can be
            // shown only when that account has bank details.
            BenefitAccount = await DataCall(DataService.GetMembershipBenefitAccount);

            if (BenefitAccount?.BankAccount != null)
            {
                ShowMakeSameBenefitLabel = true;
            }

            await base.Initialize();
            // Looks up the BSB that Prepare may have copied from the benefit account, and also
            // restarts the lookup begun by that setter.
            await GetBsbDetail();
        }

        public override void Prepare(ContributionAccount parameter)
        {
            // A null parameter is treated as an empty ContributionAccount, so the rest of the
            // method can read AccountType without a null check.
            var currentParameter = parameter ?? new ContributionAccount();

            // The returned object starts with only the account type; card or bank details are
            // added only after a successful update.
            ContributionAccount = new ContributionAccount()
            {
                AccountType = currentParameter.AccountType
            };

            // An Invoice account is edited as a bank account. For example, an incoming Invoice
            // sets CurrentAccountType to BankAccount while ContributionAccount.AccountType stays
            // Invoice.
            CurrentAccountType = currentParameter.AccountType == AccountType.Invoice
                ? AccountType.BankAccount
                : ContributionAccount.AccountType;

            // When the caller passes the benefit account's details, the form is forced to bank
            // account and prefilled. This requires currentParameter.BankAccount to be non-null.
            // Setting DDAccountBsb also starts a BSB lookup through its setter.
            if (currentParameter.IsPassFromBenefitAccount)
            {
                CurrentAccountType = AccountType.BankAccount;
                DDAccountName = currentParameter.BankAccount.AccountName;
                DDAccountNumber = currentParameter.BankAccount.AccountNumber;
                DDAccountBsb = currentParameter.BankAccount.Bsb;
                ShowAlsoUpdateBenefitTickBox = false;
            }

            // The tick box ends hidden on every path through Prepare.
            ShowAlsoUpdateBenefitTickBox = false;
        }

        /// <summary>
        /// With null the flag flips: false becomes true and true becomes false.
        /// </summary>
        private void AlsoUpdateBenefitAccount(bool? accept)
        {
            HasAcceptedUpdateBenefitAccount = accept ?? !HasAcceptedUpdateBenefitAccount;
        }

        /// <summary>
        /// Accepting is only allowed after the terms link was opened. Under fake submit the link
        /// counts as opened.
        /// </summary>
        private void AcceptTerms(bool? accept)
        {
            if (UITestHelper.IsFakeSubmit)
            {
                TermConditionLinkClicked = true;
            }

            // Refuses the tick: the "please read" error is shown, the "must agree" error is
            // hidden, and the box is forced back to unticked.
            if(!TermConditionLinkClicked)
            {
                ShowPleaseReadTermConditionErrror = true;
                ShowYouMustAgreeTermConditionErrror = false;
                HasAcceptedTerms = false;

                return;
            }

            // Null toggles the box. Unticking leaves both error flags as they were; only ticking
            // clears them.
            HasAcceptedTerms = accept ?? !HasAcceptedTerms;
            if (HasAcceptedTerms)
            {
                ShowYouMustAgreeTermConditionErrror = false;
                ShowPleaseReadTermConditionErrror = false;
            }
        }

        /// <summary>
        /// Holds the latest BSB lookup so Validate can wait for it. It is assigned only when a
        /// complete six-digit BSB is entered; otherwise the earlier task stays in place.
        /// </summary>
        private Task<BsbDetails> _bsbDetailTask;
        private async Task GetBsbDetail()
        {
            // Hyphens are ignored. "062-000" becomes "062000", six characters, and is looked up.
            // "06200" clears both BSB messages and starts no lookup.
            if (!string.IsNullOrEmpty(DDAccountBsb) && DDAccountBsb.Replace("-", "").Length == 6)
            {
                // The task is stored rather than awaited, so this method returns at once.
                // UpdateBsbSuccessMessage handles a result and BsbErrorMessage handles a failure.
                _bsbDetailTask = DataCall(ct => DataService.GetBsbDetails(DDAccountBsb.Replace("-", ""), ct), UpdateBsbSuccessMessage, BsbErrorMessage, false);
            }
            else
            {
                DDAccountBsbSuccessMessage = string.Empty;
                DDAccountBsbErrorMessage = string.Empty;
            }
        }

        /// <summary>
        /// Clears both messages first, so a new result never shows alongside a stale one.
        /// </summary>
        private Task UpdateBsbSuccessMessage(BsbDetails bsbDetails)
        {
            DDAccountBsbSuccessMessage = string.Empty;
            DDAccountBsbErrorMessage = string.Empty;

            // A response with a bank name counts as valid, and the name becomes the success
            // message that Validate later requires. A missing response or name is treated as an
            // invalid BSB.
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

        private Task BsbErrorMessage(Exception e)
        {
            // A 404 from the API means the BSB is unknown. Any other failure shows a generic
            // "could not validate" message instead.
            if (e is ApiException apiException && apiException.StatusCode == HttpStatusCode.NotFound)
            {
                DDAccountBsbErrorMessage = Resources.PleaseEnterAValidBSBNumber;
            }
            else
            {
                DDAccountBsbErrorMessage = Resources.ErrorValidatingBSB;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing when no agreement URL is configured. In that case TermConditionLinkClicked
        /// stays false, so the terms can only be accepted under fake submit.
        /// </summary>
        private async Task ViewDirectDebitTermsAndConditions()
        {
            if(!string.IsNullOrWhiteSpace(GlobalSettings.DirectDebitAgreementUrl))
            {
                // The link is marked as clicked before the browser opens, so a tick made on return
                // is accepted.
                TermConditionLinkClicked = true;
                ShowPleaseReadTermConditionErrror = false;
                await Browser.OpenAsync(GlobalSettings.DirectDebitAgreementUrl);
            }
        }

        /// <summary>
        /// Starts with hasAccepted false. After the member confirms a server AcceptMessage, Update
        /// reruns with true, which becomes HasAcceptedDiscountChange and the credit card acceptance
        /// argument.
        /// </summary>
        private async Task Update(bool hasAccepted = false)
        {
            if (await Validate())
            {
                var updateContributionAccount = new UpdateContributionAccount()
                {
                    HasAcceptedDiscountChange = hasAccepted
                };

                if (CurrentAccountType == AccountType.CreditCard)
                {
                    // Relies on Validate having accepted the date in month/year form. For example,
                    // "07/27" gives month "07" and year "27", and a string without '/' would fail
                    // at the index on the next lines.
                    var splittedExpiryDate = CreditCardExpiryDate.Split('/');
                    var month = splittedExpiryDate[0];
                    var year = splittedExpiryDate[1];

                    var creditCardDetails = new CreditCardDetails()
                    {
                        CardHolderName = CreditCardHolderName,
                        CardNumber = CreditCardNumber,
                        CreditCardExpiryMonth = month,
                        CreditCardExpiryYear = year
                    };

                    // Remains null unless a final payment result is obtained. A null result skips
                    // the block below.
                    PaymentResult result = null;

                    if (UITestHelper.IsFakeSubmit)
                    {
                        result = await DataCall(ct => FakeRetrievePaymentResult(ct));
                    }
                    else
                    {
                        // Credit card updates take two steps: this call returns a response with a
                        // ReferenceId, and RetrieveCreditCardUpdateResult then fetches the
                        // outcome. CreditCardError handles failures in either step.
                        var response = await DataCall(ct => DataService.UpdateCreditCardDetails(creditCardDetails, hasAccepted, ct), onError: CreditCardError);

                        if (response != null)
                        {
                            if (!string.IsNullOrWhiteSpace(response.AcceptMessage))
                            {
                                // On Android the server text goes in the dialog message; on other
                                // platforms it goes in the title.
                                var confirm = await UserDialogs.ConfirmAsync(new ConfirmConfig
                                {
                                    Title = DeviceInfo.Platform == DevicePlatform.Android ? null : response.AcceptMessage,
                                    Message = DeviceInfo.Platform == DevicePlatform.Android ? response.AcceptMessage : null,
                                    CancelText = Resources.Cancel,
                                    OkText = Resources.Update
                                });

                                if (confirm)
                                {
                                    // The rerun validates again and submits with acceptance, then
                                    // handles its own result and closing. In this frame result
                                    // stays null, so nothing further happens here.
                                    await Update(true);
                                }
                            }
                            else
                            {
                                result = await DataCall(ct => DataService.RetrieveCreditCardUpdateResult(response.ReferenceId, ct), onError: CreditCardError);
                            }
                        }
                    }

                    if (result != null)
                    {
                        if (result.IsSuccess)
                        {
                            _analyticsService.LogEvent("member_updated_contribution_account");

                            // Clears any bank details and stores only a masked card number and the
                            // holder name before the account is returned to the previous screen.
                            ContributionAccount.BankAccount = null;
                            ContributionAccount.AccountType = AccountType.CreditCard;
                            ContributionAccount.CreditCard = new CreditCard
                            {
                                MaskedCardNumber = GetMaskedCreditCard(CreditCardNumber),
                                CardHolderName = CreditCardHolderName
                            };
                            ContributionAccount.ReceiptSentTo = result.ReceiptSentTo;
                            ContributionAccount.Information = result.Information;
                            ContributionAccount.DelayedUpdate = result.DelayedUpdate;

                            await _navigationService.Close(this, ContributionAccount);
                        }
                        else
                        {
                            // Shows the server's message when one is provided, and a generic
                            // credit card error otherwise.
                            if(!string.IsNullOrWhiteSpace(result.Message))
							{
                                this.ErrorText = result.Message;
                            }
                            else
							{
                                this.ErrorText = Resources.GenericCreditCardUpdateErrorOnContributionUpdatePage;
                            }
                        }
                    }
                }
                else if (CurrentAccountType == AccountType.BankAccount)
                {
                    // The request gets the trimmed name and the BSB without hyphens. The account
                    // number is sent as entered, so any spaces Validate allowed are kept.
                    var bankAccount = new BankAccount()
                    {
                        AccountName = DDAccountName.Trim(),
                        Bsb = DDAccountBsb.Replace("-", ""),
                        AccountNumber = DDAccountNumber
                    };

                    updateContributionAccount.BankAccount = bankAccount;
                    updateContributionAccount.UpdateBenefitAccount = HasAcceptedUpdateBenefitAccount;

                    if (UITestHelper.IsFakeSubmit)
                    {
                        // Both branches route the response to BankUpdateSuccess, which handles
                        // confirmation and closing.
                        await DataCall(ct => FakeUpdateMembershipContributionAccount(updateContributionAccount.UpdateBenefitAccount, ct), BankUpdateSuccess);
                    }
                    else
                    {
                        await DataCall(ct => DataService.UpdateMembershipContributionAccount(updateContributionAccount, ct), BankUpdateSuccess);
                    }
                }
            }
        }

        /// <summary>
        /// Requires BenefitAccount.BankAccount to be non-null; the label that leads here is shown
        /// only in that case. Setting DDAccountBsb also starts a BSB lookup through its setter.
        /// </summary>
        private async Task MakeSameBenefitAccount()
        {
            DDAccountBsb = BenefitAccount.BankAccount.Bsb;
            DDAccountName = BenefitAccount.BankAccount.AccountName;
            DDAccountNumber = BenefitAccount.BankAccount.AccountNumber;
            ShowMakeSameBenefitLabel = false;
            ShowAlsoUpdateBenefitTickBox = false;

            await Task.CompletedTask;
        }

        private async Task ScanCard()
        {
            // The shared helper handles camera permission and prompts. A denied permission leaves
            // the form untouched.
            var scanCardResult = await CreditCardHelper.ScanCard(_payCardsRecognizerService, UserDialogs);

            if (scanCardResult.ScanPermissionDenied) return;

            // Only fields the scan actually read overwrite what was typed. Each assignment runs
            // that field's live check through its setter.
            if (!string.IsNullOrEmpty(scanCardResult.CardNumber))
            {
                CreditCardNumber = scanCardResult.CardNumber;
            }

            if (!string.IsNullOrEmpty(scanCardResult.CreditCardExpiryDateFromScan))
            {
                CreditCardExpiryDate = scanCardResult.CreditCardExpiryDateFromScan;
            }

            if (!string.IsNullOrEmpty(scanCardResult.CardHolderName))
            {
                CreditCardHolderName = scanCardResult.CardHolderName;
            }
        }

        /// <summary>
        /// Used only under fake submit: after a 100 ms delay it returns a successful result with an
        /// empty message.
        /// </summary>
        private async Task<PaymentResult> FakeRetrievePaymentResult(CancellationToken cancellationToken)
        {
            await Task.Delay(100, cancellationToken);

            return new PaymentResult
            {
                IsSuccess = true,
                Message = ""
            };
        }

        /// <summary>
        /// Fake bank update that echoes the "also update benefit account" choice, so
        /// BankUpdateSuccess still follows its normal path.
        /// </summary>
        private async Task<UpdateContributionAccountResponse> FakeUpdateMembershipContributionAccount(bool updateBenefitAccount, CancellationToken cancellationToken)
        {
            await Task.Delay(100, cancellationToken);

            return new UpdateContributionAccountResponse()
            {
                BenefitAccountUpdated = updateBenefitAccount
            };
        }

        /// <summary>
        /// Keeps the first six and last three digits, with a fixed run of seven x's between them,
        /// whatever the number's length. For example, "4111 1111 1111 1111" becomes
        /// "411111xxxxxxx111". The number must have at least six digits.
        /// </summary>
        private string GetMaskedCreditCard(string creditCardNumber)
        {
            creditCardNumber = creditCardNumber.Replace(" ", string.Empty);
            var first = creditCardNumber.Substring(0, 6);
            var last = creditCardNumber.Substring(creditCardNumber.Length - 3);

            return first + "xxxxxxx" + last;
        }

        /// <summary>
        /// Only a 400 response with a body can supply a message for the member, through
        /// GetApiErrorMessage. Every other failure, or a 400 whose message is blank, is logged to
        /// the crash service and shown as a generic error.
        /// </summary>
        private Task CreditCardError(Exception e)
        {
            if (e is Refit.ApiException apiException)        
            {
                if (apiException.StatusCode == HttpStatusCode.BadRequest && apiException.HasContent)
                {
                    var errorText = GetApiErrorMessage(apiException);

                    if (!string.IsNullOrWhiteSpace(errorText))
                    {
                        ErrorText = errorText;
                    }
                    else
                    {
                        CrashService.LogException(e);
                        ErrorText = Resources.GenericCreditCardUpdateErrorOnContributionUpdatePage;
                    }
                }
                else
                {
                    CrashService.LogException(e);
                    ErrorText = Resources.GenericCreditCardUpdateErrorOnContributionUpdatePage;
                }
            }
            else
            {
                CrashService.LogException(e);
                ErrorText = Resources.GenericCreditCardUpdateErrorOnContributionUpdatePage;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs only after a successful bank update call, whether real or fake.
        /// </summary>
        private async Task BankUpdateSuccess(UpdateContributionAccountResponse response)
        {
            if (!string.IsNullOrWhiteSpace(response.AcceptMessage))
            {
                var confirm = await UserDialogs.ConfirmAsync(new ConfirmConfig
                {
                    Title = DeviceInfo.Platform == DevicePlatform.Android ? null : response.AcceptMessage,
                    Message = DeviceInfo.Platform == DevicePlatform.Android ? response.AcceptMessage : null,
                    CancelText = Resources.Cancel,
                    OkText = Resources.Update
                });

                if (confirm)
                {
                    // Reruns the whole update with acceptance. The rerun reaches this method again
                    // with a new response, and the later response decides whether the screen
                    // closes.
                    await Update(true);
                }
            }
            else
            {
                // Unlike the request sent in Update, this copy keeps the BSB as typed, hyphens
                // included.
                var bankAccount = new BankAccount()
                {
                    AccountName = DDAccountName.Trim(),
                    Bsb = DDAccountBsb,
                    AccountNumber = DDAccountNumber
                };

                ContributionAccount.BankAccount = bankAccount;
                ContributionAccount.AccountType = AccountType.BankAccount;
                ContributionAccount.ReceiptSentTo = response.ReceiptSentTo;
                ContributionAccount.Information = response.Information;
                ContributionAccount.DelayedUpdate = response.DelayedUpdate;

                _analyticsService.LogEvent("member_updated_contribution_account");

                // The result is handed back before the optional benefit account refresh below, so
                // that refresh runs after the close call has completed.
                await _navigationService.Close(this, ContributionAccount);

                if (response.BenefitAccountUpdated)
                {
                    // When the server reports that the benefit account was also changed, the
                    // benefit account is fetched again and its bank details are set to the entered
                    // values.
                    var benefitAccount = await DataCall(DataService.GetMembershipBenefitAccount);
                    benefitAccount.BankAccount = new BankAccount()
                    {
                        AccountName = DDAccountName.Trim(),
                        Bsb = DDAccountBsb,
                        AccountNumber = DDAccountNumber
                    };
                }
            }

        }

        private void OnCreditCardNumberChanged()
        {
            // Detects the card type for the entry icon and checks the partial number on every
            // change, so errors show while typing.
            CreditCardType = CreditCardHelper.ValidateCreditCardType(CreditCardNumber);
            CreditCardNumberErrorMessage = CreditCardHelper.ValidatePartialCreditCardNumber(CreditCardNumber);
        }

        private void OnCreditCardHolderNameChanged()
        {
            // Any digit in the name makes it invalid. Only Validate reports an empty name.
            if (CreditCardHolderName.Any(c => char.IsNumber(c)))
            {
                CreditCardHolderNameErrorMessage = Resources.PleaseEnterAValidCardHolderName;
            }
            else
            {
                CreditCardHolderNameErrorMessage = string.Empty;
            }
        }

        private void OnCreditCardExpiryDateChanged()
        {
            // Checks only a complete five-character entry such as "07/27". A shorter partial entry
            // keeps whatever message was shown before.
            if (CreditCardExpiryDate.Length == 5)
            {
                CreditCardExpiryDateErrorMessage = CreditCardHelper.ValidateExpiryDate(CreditCardExpiryDate);
            }
        }

        private void OnDDAccountNameChanged()
        {
            // Only clears the error once text is entered; the empty-field errors come from
            // Validate.
            if (!string.IsNullOrEmpty(DDAccountName))
            {
                DDAccountNameErrorMessage = string.Empty;
            }
        }

        private void OnDDAccountBsbChanged()
        {
            // A non-empty change clears both BSB messages and starts a new lookup. GetBsbDetail
            // itself only checks whether the BSB has six digits.
            if (!string.IsNullOrEmpty(DDAccountBsb))
            {
                DDAccountBsbErrorMessage = string.Empty;
                DDAccountBsbSuccessMessage = string.Empty;
                // Not awaited; the lookup task is kept in _bsbDetailTask for Validate to await.
                GetBsbDetail();
            }
        }

        private void OnDDAccountNumberChanged()
        {
            if (!string.IsNullOrEmpty(DDAccountNumber))
            {
                DDAccountNumberErrorMessage = string.Empty;
            }
        }


        /// <summary>
        /// Sets every field and page error it finds and returns whether the form may be submitted.
        /// The BankSwitchAccount check uses the original account type, not the selected one.
        /// </summary>
        public async Task<bool> Validate()
        {
            if (ContributionAccount.AccountType == AccountType.BankSwitchAccount)
            {
                ErrorText = Resources.CannotUpdateForYourAccountType;
                return false;
            }

            bool valid = true;

            if (CurrentAccountType == AccountType.CreditCard)
            {
                // When all three card fields are blank, only the page-level error is shown and the
                // field errors are left untouched.
                if (string.IsNullOrWhiteSpace(CreditCardHolderName) && string.IsNullOrWhiteSpace(CreditCardNumber) && string.IsNullOrWhiteSpace(CreditCardExpiryDate))
                {
                    ErrorText = Resources.ContributionAccountDetailsCannotBeEmpty;
                    return false;
                }
                else
                {
                    ErrorText = string.Empty;
                }

                if (string.IsNullOrWhiteSpace(CreditCardHolderName))
                {
                    CreditCardHolderNameErrorMessage = Resources.PleaseEnterACardHolderName;
                    valid = false;
                }
                else if (CreditCardHolderName.Any(c => char.IsNumber(c)))
                {
                    CreditCardHolderNameErrorMessage = Resources.PleaseEnterAValidCardHolderName;
                    valid = false;
                }
                else
                {
                    CreditCardHolderNameErrorMessage = string.Empty;
                }

                if (string.IsNullOrWhiteSpace(CreditCardNumber))
                {
                    CreditCardNumberErrorMessage = Resources.PleaseEnterACreditCardNumber;
                    valid = false;
                }
                else
                {
                    // Spaces are removed before the full check. For example, "4111 1111 1111 1111"
                    // is checked as sixteen digits.
                    var formattedCreditCardNumber = CreditCardNumber.Trim().Replace(" ", string.Empty);
                    CreditCardNumberErrorMessage = CreditCardHelper.ValidateCompleteCreditCardNumber(formattedCreditCardNumber);

                    if (!string.IsNullOrWhiteSpace(CreditCardNumberErrorMessage))
                    {
                        valid = false;
                    }
                }

                if (string.IsNullOrWhiteSpace(CreditCardExpiryDate))
                {
                    CreditCardExpiryDateErrorMessage = Resources.PleaseEnterAnExpiryDate;
                    valid = false;
                }
                else
                {
                    var expiryDateErrorMessage = CreditCardHelper.ValidateExpiryDate(CreditCardExpiryDate);
                    if (!string.IsNullOrWhiteSpace(expiryDateErrorMessage))
                    {
                        CreditCardExpiryDateErrorMessage = expiryDateErrorMessage;
                        valid = false;
                    }
                    else
                    {
                        CreditCardExpiryDateErrorMessage = string.Empty;
                    }
                }
            }

            if (CurrentAccountType == AccountType.BankAccount)
            {
                // Waits for a pending BSB lookup while the screen shows as busy, so the BSB
                // messages below reflect the latest entry.
                if (_bsbDetailTask != null && !_bsbDetailTask.IsCompleted)
                {
                    IsBusy = true;
                    await _bsbDetailTask;
                    IsBusy = false;
                }

                // When all three bank fields are blank, only the page-level error is shown.
                if (string.IsNullOrWhiteSpace(DDAccountName) && string.IsNullOrWhiteSpace(DDAccountBsb) && string.IsNullOrWhiteSpace(DDAccountNumber))
                {
                    ErrorText = Resources.ContributionAccountDetailsCannotBeEmpty;
                    return false;
                }
                else
                {
                    ErrorText = string.Empty;
                }

                if (string.IsNullOrWhiteSpace(DDAccountName))
                {
                    DDAccountNameErrorMessage = Resources.PleaseEnterAnAccountName;
                    valid = false;
                }
                else if (!Regex.IsMatch(DDAccountName.Trim(), RegexHelper.BankAccountNamePattern, RegexOptions.None, TimeSpan.FromSeconds(2)))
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
                    // Reached only with a six-digit BSB, for which the setter has already started
                    // a lookup. The lookup's error message then decides validity.
                    await _bsbDetailTask;

                    if (!string.IsNullOrWhiteSpace(DDAccountBsbErrorMessage))
                    {
                        valid = false;
                    }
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

                // A BSB without a looked-up bank name blocks submission even when no field message
                // was set, such as while no lookup result has arrived.
                if (string.IsNullOrWhiteSpace(DDAccountBsbSuccessMessage))
                {
                    valid = false;
                }
            }

            // Always checked, whatever the account type. It shows "must agree" instead of "please
            // read".
            if (!HasAcceptedTerms)
            {
                ShowPleaseReadTermConditionErrror = false;
                ShowYouMustAgreeTermConditionErrror = true;
                valid = false;
            }

            //For UI Test with Fake Submit should allow all the time
            //This is to test all other end to end functions
            if (UITestHelper.IsFakeSubmit)
            {
                // Overrides every check above and also ticks the terms, so the fake submit path
                // always proceeds.
                valid = true;
                HasAcceptedTerms = true;
                ShowPleaseReadTermConditionErrror = false;
                ShowYouMustAgreeTermConditionErrror = false;
            }

            return valid;
        }
    }
}
