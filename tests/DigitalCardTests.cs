using Fusion.MobileHealthFund.Core.ViewModels;
using Fusion.MobileHealthFund.Core.ViewModels.PersonVerification;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [Collection("app")]
    public class DigitalCardTests
    {
        [Fact]
        public void CardIsRefusedUntilThePersonIsVerified_AWrongCodeKeepsTheMemberSignedIn_TheCardGoesThroughNfc()
        {
            using var api = new ApiStandIn();
            var phone = TestPhone.SignedIn(api).Type("open talrorix://digitalcard");
            Assert.IsType<PersonVerificationMemberSelectionViewModel>(phone.Top);

            // 000000 is used as a wrong code. The member must stay on code entry, still signed in.
            phone.Type("PersonSelectedCommand 1", "Code = 000000", "NextCommand");
            Assert.IsType<PersonVerificationCodeEntryViewModel>(phone.Top);
            Assert.Equal("The number you entered doesn't match the code we sent. Please try again.", phone.Screen<PersonVerificationCodeEntryViewModel>().CodeErrorMessage);

            phone.Type("Code = " + api.LastCode(), "NextCommand");
            Assert.Equal("EX 1000 0001", phone.Screen<DigitalCardViewModel>().DigitalCard.CardNumber);
            // Tapping sends the card over NFC, which the phone records in Said. Going back must
            // leave the card screen.
            phone.Type("tap", "back");
            Assert.Contains("NFC sends: EX 1000 0001", phone.Said);
            Assert.IsNotType<DigitalCardViewModel>(phone.Top);
        }
    }
}
