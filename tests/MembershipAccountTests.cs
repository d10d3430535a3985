/*
 * Drives the membership screens on a signed-in TestPhone: contact details, communication
 * preferences, contribution and benefit accounts, and contribution frequency. Tests that save
 * changes open their own ApiStandIn, dispose it, and confirm each change by leaving and reopening
 * the screen. Tests that only read or are refused share the collection's _api. Bare inputs such as
 * ok, y and n follow an UpdateCommand and answer what it asks.
 */
using System.Linq;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.PaymentDetail;
using Fusion.MobileHealthFund.Core.ViewModels.Membership;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [Collection("app")]
    public class MembershipAccountTests
    {
        readonly ApiStandIn _api;

        public MembershipAccountTests(ApiStandIn api) => _api = api;

        [Fact]
        public void ContactDetailsChangesAreSavedAndShownAgain()
        {
            using var api = new ApiStandIn();
            // An invalid email, UpdateCommand and then ok must leave the email editor on top, so
            // the bad address is not accepted.
            var phone = TestPhone.SignedIn(api).Type("tap Membership", "tap Contact details", "EditEmailCommand 1", "EmailAddress = not-an-email", "UpdateCommand", "ok");
            Assert.IsType<UpdateEmailAddressViewModel>(phone.Top);

            // Email, mobile and home address are changed in turn; back and tap Contact details
            // reopen the screen so the values below are read afresh.
            phone.Type("EmailAddress = sam.new@example.com", "UpdateCommand", "EditPhoneCommand 1", "PhoneNumber = 0499 888 777", "UpdateCommand",
                "EditAddressCommand HomeAddress", "Address.Line1 = 5 New Road", "UpdateCommand", "back", "tap Contact details");
            var details = phone.Screen<ContactDetailsViewModel>();
            Assert.Equal("sam.new@example.com", details.EmailAddresses.Single().Email);
            Assert.Equal("0499 888 777", details.PhoneNumbers.First(p => p.Type == PhoneNumberType.Mobile1).Number);
            Assert.Equal("5 New Road", details.HomeAddress.Line1);
        }

        [Fact]
        public void PromotionsPreferenceIsSavedAndLeavesMembershipEmailsOn()
        {
            using var api = new ApiStandIn();
            var phone = TestPhone.SignedIn(api).Type("tap Membership", "open talrorix://commsprefs", "UpdatePromosOffersCommand", "CommsPrefs.PromoSms = true", "UpdateCommand",
                "back", "open talrorix://commsprefs");
            var prefs = phone.Screen<CommsPrefsViewModel>().CommsPrefs;
            // Turning PromoSms on must leave MshipEmail on.
            Assert.True(prefs.PromoSms);
            Assert.True(prefs.MshipEmail);
        }

        [Fact]
        public void CommsPrefsOfTheOtherPeopleAreOfferedToThePolicyHolderButNotToADependant()
        {
            var holder = TestPhone.SignedIn(_api).Type("tap Membership", "open talrorix://commsprefs");
            // For the holder, MemberSelectionCommand must be executable, so other people's
            // preferences can be reached.
            Assert.True(holder.Screen<CommsPrefsViewModel>().MemberSelectionCommand.CanExecute(null));

            // A second TestPhone signs in with the same details but, after CancelCommand, picks
            // person 3 as the dependant, and for that person the selection command must be
            // disabled.
            var dependant = new TestPhone(_api).Type("CloseCommand", "SignInCommand", "Username = 10000001", "Password = Family#2024", "SignInCommand",
                "CancelCommand", "PersonSelectedCommand 3", "tap Membership", "open talrorix://commsprefs");
            Assert.False(dependant.Screen<CommsPrefsViewModel>().MemberSelectionCommand.CanExecute(null));
        }

        [Fact]
        public void DirectDebitByCardThenBankAndANewFrequencyWithItsAmount()
        {
            using var api = new ApiStandIn();
            // The expiry is two years ahead in MM/yy, and the terms are viewed and accepted before
            // UpdateCommand; y answers what the update asks.
            var phone = TestPhone.SignedIn(api).Type("tap Membership", "tap Contribution account", "EditPaymentDetailsCommand", "CurrentAccountType = CreditCard",
                "CreditCardHolderName = Sam Taylor", "CreditCardNumber = 4111 1111 1111 1111", $"CreditCardExpiryDate = {System.DateTime.Today.AddYears(2):MM/yy}",
                "ViewTermsAndConditionsCommand", "AcceptTermsCommand", "UpdateCommand", "y", "back", "tap Contribution account");
            var screen = phone.Screen<ContributionAccountViewModel>();
            Assert.Equal(AccountType.CreditCard, screen.ContributionAccount.AccountType);
            // CanEdit must still be true, so the same account can be switched to a bank account
            // below.
            Assert.True(screen.CanEdit);

            phone.Type("EditPaymentDetailsCommand", "CurrentAccountType = BankAccount", "DDAccountName = Sam Taylor", "DDAccountBsb = 062-000",
                "DDAccountNumber = 11223344", "ViewTermsAndConditionsCommand", "AcceptTermsCommand", "UpdateCommand", "back", "tap Contribution account");
            Assert.Equal("11223344", phone.Screen<ContributionAccountViewModel>().ContributionAccount.BankAccount.AccountNumber);

            // SelectedFrequency = 2 must become Fortnightly, and the amount the editor calculates
            // must be the amount the policy then shows.
            phone.Type("back", "tap Policy details", "EditFrequencyCommand", "SelectedFrequency = 2");
            var amount = phone.Screen<UpdateContributionFrequencyViewModel>().CalculatedAmount;
            phone.Type("UpdateCommand");
            var plan = phone.Screen<PolicyViewModel>().Plan;
            Assert.Equal(ContributionFrequency.Fortnightly, plan.ContributionFrequency);
            Assert.Equal(amount, plan.ContributionAmount);
            Assert.True(amount > 0 && amount < 434.19m);
        }

        [Fact]
        public void DirectCreditAccountIsChangedWithItsBranchLookedUp()
        {
            using var api = new ApiStandIn();
            var phone = TestPhone.SignedIn(api).Type("tap Membership", "tap Benefit account", "EditPaymentDetailsCommand", "DDAccountName = Sam Taylor",
                "DDAccountBsb = 112-879", "DDAccountNumber = 99887766");
            // The BSB is looked up as soon as it is typed, before any UpdateCommand, and the
            // branch text appears.
            Assert.Equal("Demo Savings, Melbourne", phone.Screen<UpdateBenefitAccountViewModel>().DDAccountBsbSuccessMessage);

            // n answers what UpdateCommand asks, and the reopened screen must show the new account
            // number.
            phone.Type("UpdateCommand", "n", "back", "tap Benefit account");
            Assert.Equal("99887766", phone.Screen<BenefitAccountViewModel>().BenefitAccount.BankAccount.AccountNumber);
        }

        [Fact]
        public void InvalidBsbAndAccountNumberAreRefused()
        {
            // 999-999 has six digits and is still refused, and 12ab is refused for its letters.
            var phone = TestPhone.SignedIn(_api).Type("tap Membership", "tap Contribution account", "EditPaymentDetailsCommand", "DDAccountName = Sam Taylor",
                "DDAccountBsb = 999-999", "DDAccountNumber = 12ab", "ViewTermsAndConditionsCommand", "AcceptTermsCommand", "UpdateCommand");
            var debit = phone.Screen<UpdateContributionAccountViewModel>();
            Assert.Equal("Please enter a valid 6-digit BSB number.", debit.DDAccountBsbErrorMessage);
            Assert.Equal("Please enter a valid account number.", debit.DDAccountNumberErrorMessage);

            // On the benefit account, 12 is too short for a BSB, and 1234567890 has ten digits,
            // one more than the nine allowed.
            phone.Type("back", "back", "tap Benefit account", "EditPaymentDetailsCommand", "DDAccountName = Sam Taylor",
                "DDAccountBsb = 12", "DDAccountNumber = 1234567890", "UpdateCommand");
            var credit = phone.Screen<UpdateBenefitAccountViewModel>();
            Assert.Equal("Please enter a valid 6-digit BSB number.", credit.DDAccountBsbErrorMessage);
            Assert.Equal("Account number must be between 1 and 9 digits.", credit.DDAccountNumberErrorMessage);
            phone.Type("back"); // the account screen awaits this editor's result; no result stays pending after the test
        }
    }
}
