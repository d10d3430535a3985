/*
 * Follows the digital card deep link. A person must be chosen and must enter the right code before
 * the card shows. A wrong code keeps the code screen on top, and a resend must keep the same code.
 * Tapping the card sends it over NFC.
 */
using System;
using System.Threading;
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

            phone.Type("PersonSelectedCommand 1", "Code = 000000", "NextCommand");
            Assert.IsType<PersonVerificationCodeEntryViewModel>(phone.Top);
            Assert.Equal("The number you entered doesn't match the code we sent. Please try again.", phone.Screen<PersonVerificationCodeEntryViewModel>().CodeErrorMessage);

            // LastCode is read before and after the resend, and the two must match.
            var code = api.LastCode();
            phone.Type("ResendCodeCommand");
            Assert.Equal(code, api.LastCode());
            Assert.NotEmpty(phone.Screen<PersonVerificationCodeEntryViewModel>().ResendTimerMessage);

            phone.Type("Code = " + code, "NextCommand");
            Assert.Equal("EX 1000 0001", phone.Screen<DigitalCardViewModel>().DigitalCard.CardNumber);
            phone.Type("tap", "back");
            Assert.Contains("NFC sends: EX 1000 0001", phone.Said);
            Assert.IsNotType<DigitalCardViewModel>(phone.Top);
        }

        [Fact]
        public void AResendThatFailsAfterTheWaitStartsTheWaitAgain()
        {
            var api = new ApiStandIn();
            var phone = TestPhone.SignedIn(api).Type("open talrorix://digitalcard", "PersonSelectedCommand 1");
            // The phone sleeps 31 seconds and then the api is disposed, so the resend comes after
            // the wait and fails; the timer message must still show.
            Thread.Sleep(TimeSpan.FromSeconds(31));
            api.Dispose();

            phone.Type("ResendCodeCommand");
            Assert.NotEmpty(phone.Screen<PersonVerificationCodeEntryViewModel>().ResendTimerMessage);
        }
    }
}
