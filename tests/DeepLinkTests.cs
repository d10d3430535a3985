/*
 * Opens links with the app's scheme and checks which screen ends on top, signed in or signed out.
 */
using Fusion.MobileHealthFund.Core.ViewModels;
using Fusion.MobileHealthFund.Core.ViewModels.Payment;
using Fusion.MobileHealthFund.Core.ViewModels.ResetPassword;
using Fusion.MobileHealthFund.Core.ViewModels.SubmitDocument;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [Collection("app")]
    public class DeepLinkTests
    {
        readonly ApiStandIn _api;

        public DeepLinkTests(ApiStandIn api) => _api = api;

        [Fact]
        public void SignedOutLinkGoesThroughSignInToItsScreen()
        {
            // Signed out, the link first leads to sign-in.
            var phone = TestPhone.SignedIn(_api).Type("tap Sign out", "open talrorix://claims");
            Assert.IsType<SignInViewModel>(phone.Top);

            // After signing in and picking the first person, the screen the link asked for is
            // shown.
            phone.Type("Password = Family#2024", "SignInCommand", "CancelCommand", "PersonSelectedCommand 1");
            Assert.IsType<ClaimsViewModel>(phone.Top);
        }

        [Fact]
        public void ResetPasswordAndSubmitDocumentLinksGoWhereTheRoutingSends()
        {
            // A fresh phone that is not signed in closes its first screen, then opens the reset
            // link.
            Assert.IsType<ResetPasswordVerificationViewModel>(new TestPhone(_api).Type("CloseCommand", "open talrorix://resetpassword").Top);

            var phone = TestPhone.SignedIn(_api).Type("open talrorix://submitdocument");
            Assert.IsType<DocumentSelectionViewModel>(phone.Top);
            // With a document type, encoded as in a URL, the selection step is skipped.
            phone.Type("open talrorix://submitdocument?documenttype=Medical%20certificate");
            Assert.IsType<DocumentIntroViewModel>(phone.Top);
            // An unknown route leaves the top screen as it was.
            phone.Type("open talrorix://nosuchscreen");
            Assert.IsType<DocumentIntroViewModel>(phone.Top);
        }

        [Fact]
        public void UpdateCardsShowTheCardsAndACardLinkOpensItsScreen()
        {
            var phone = TestPhone.SignedIn(_api).Type("open talrorix://updatecards");
            Assert.Equal(4, phone.Screen<UpdateCardsViewModel>().Items.Count);

            phone.Type("ViewLinkCommand 2");
            Assert.IsType<PaymentIntroViewModel>(phone.Top);
        }
    }
}
