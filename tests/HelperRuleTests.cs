using Fusion.MobileHealthFund.Core.Helpers;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    public class HelperRuleTests
    {
        [Fact]
        public void PasswordNeedsItsLengthAndEachKindOfCharacterAsked()
        {
            var rule = new PasswordHelper().MustHaveLength(8).MustHaveAtAtLeastOneUpperCase().MustHaveAtAtLeastOneLowerCase().MustHaveAtAtLeastOneNumberic();
            Assert.True(rule.Validate("Family2024"));
            Assert.False(rule.Validate("Fam2024"));
            Assert.False(rule.Validate("family2024"));
            Assert.False(rule.Validate("FAMILY2024"));
            Assert.False(rule.Validate("FamilyNine"));
            Assert.False(rule.Validate("Family202420242024202"));
            Assert.True(new PasswordHelper().MustHaveLength(8).MustHaveAtAtLeastOneSpecialCharacter().Validate("family#24"));
            Assert.False(new PasswordHelper().MustHaveLength(8).MustHaveAtAtLeastOneSpecialCharacter().Validate("family24"));
        }
    }
}
