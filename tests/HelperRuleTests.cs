using Fusion.MobileHealthFund.Core;
using Fusion.MobileHealthFund.Core.Helpers;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    public class HelperRuleTests
    {
        [Fact]
        public void PasswordNeedsItsLengthAndEachKindOfCharacterAsked()
        {
            // Each rejected password below breaks one rule: too short, no capital, no lower case,
            // no digit, and at 21 characters too long, so MustHaveLength also caps the length.
            var rule = new PasswordHelper().MustHaveLength(8).MustHaveAtAtLeastOneUpperCase().MustHaveAtAtLeastOneLowerCase().MustHaveAtAtLeastOneNumberic();
            Assert.True(rule.Validate("Family2024"));
            Assert.False(rule.Validate("Fam2024"));
            Assert.False(rule.Validate("family2024"));
            Assert.False(rule.Validate("FAMILY2024"));
            Assert.False(rule.Validate("FamilyNine"));
            Assert.False(rule.Validate("Family202420242024202"));
            // The special character rule is checked on its own, with a length rule.
            Assert.True(new PasswordHelper().MustHaveLength(8).MustHaveAtAtLeastOneSpecialCharacter().Validate("family#24"));
            Assert.False(new PasswordHelper().MustHaveLength(8).MustHaveAtAtLeastOneSpecialCharacter().Validate("family24"));
        }

        [Fact]
        public void CardNumberMustPassTheChecksumAndBeAnAcceptedBrand_ExpiryMustBeAhead()
        {
            ICreditCardHelper cards = new CreditCardHelper();
            // An empty string means valid; otherwise the error text is returned.
            Assert.Equal("", cards.ValidateCompleteCreditCardNumber("4111 1111 1111 1111"));
            // Changing only the last digit breaks the checksum.
            Assert.Equal(Resources.PleaseEnterAValidCreditCardNumber, cards.ValidateCompleteCreditCardNumber("4111 1111 1111 1112"));
            // A 15 digit number grouped 4-6-5 that passes the checksum but is not an accepted
            // brand.
            Assert.Equal(Resources.CreditCardTypeErrorMessage, cards.ValidateCompleteCreditCardNumber("3782 822463 10005"));
            // Partial numbers, as typed, are judged by their first characters; a letter gets the
            // brand error.
            Assert.Equal("", cards.ValidatePartialCreditCardNumber("5555"));
            Assert.Equal(Resources.CreditCardTypeErrorMessage, cards.ValidatePartialCreditCardNumber("41a1"));
            // Card expiry is MM/yy and must lie ahead; month 13 fails.
            Assert.Equal("", cards.ValidateExpiryDate(System.DateTime.Today.AddYears(1).ToString("MM/yy")));
            Assert.Equal(Resources.PleaseEnterAValidCreditCardExpiredDate, cards.ValidateExpiryDate(System.DateTime.Today.AddYears(-1).ToString("MM/yy")));
            Assert.Equal(Resources.PleaseEnterAValidCreditCardExpiredDate, cards.ValidateExpiryDate("13/30"));
        }

        [Fact]
        public void MedicareNumberNeedsItsCheckDigit_ExpiryIsMonthAndYear()
        {
            var medicare = new MedicareDetailValidator();
            // Changing the ninth digit fails the check, and so do a leading 7 and a number that is
            // too short.
            Assert.True(medicare.ValidateMedicareNumber("2123 45670 1"));
            Assert.False(medicare.ValidateMedicareNumber("2123 45671 1"));
            Assert.False(medicare.ValidateMedicareNumber("7123 45670 1"));
            Assert.False(medicare.ValidateMedicareNumber("2123 4567"));
            // Medicare expiry is MM/yyyy with a four digit year; a bad month or a past year fails.
            Assert.Equal("", medicare.ValidateExpiryDate("03/" + (System.DateTime.Today.Year + 2)));
            Assert.Equal(Resources.PleaseEnterAValidMedicareExpiryDate, medicare.ValidateExpiryDate("13/" + (System.DateTime.Today.Year + 2)));
            Assert.Equal(Resources.PleaseEnterAValidMedicareExpiryDate, medicare.ValidateExpiryDate("03/" + (System.DateTime.Today.Year - 2)));
        }
    }
}
