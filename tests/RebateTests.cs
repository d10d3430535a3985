using Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [Collection("app")]
    public class RebateTests
    {
        readonly ApiStandIn _api;

        public RebateTests(ApiStandIn api) => _api = api;

        /// <summary>
        /// These steps run from the details screen to the review: register, pass the intermediate
        /// steps, accept, and pass the remaining ones.
        /// </summary>
        static readonly string[] ToReview = { "RegisterCommand", "NextCommand", "NextCommand", "NextCommand", "HasAccepted = true", "NextCommand", "NextCommand", "NextCommand" };

        [Fact]
        public void ChangedTierAndMedicareCardAreShownAgain_TheDeclarationSendsTheNewCard()
        {
            using var api = new ApiStandIn();
            // Sets tier 2 and a new card number, each accepted and saved. Going back and reopening
            // must show both values read back.
            var phone = TestPhone.SignedIn(api).Type("OpenRebateCommand", "UpdateIncomeTierCommand", "SelectedTier = 2", "HasAccepted = true", "UpdateCommand",
                "UpdateMedicareDetailsCommand", "CardNumber = 3123456711", "HasAccepted = true", "UpdateCommand", "back", "OpenRebateCommand");
            var details = phone.Screen<RebateDeclarationDetailsViewModel>();
            Assert.Equal(2, details.CurrentIncomeTier.TierId);
            Assert.Equal("3123456711", details.MedicareDetails.CardNumber);

            phone.Type(ToReview).Type("RebateDeclarationAccepted = true", "SubmitCommand");
            Assert.IsType<RebateDeclarationSuccessViewModel>(phone.Top);

            // After a successful submission, reopening from the dashboard must still show the new
            // card number.
            phone.Type("ViewDashboardCommand", "OpenRebateCommand");
            Assert.Equal("3123456711", phone.Screen<RebateDeclarationDetailsViewModel>().MedicareDetails.CardNumber);
        }

        [Fact]
        public void AWrongMedicareNumberIsRefused_ADeclarationTheApiRefusesShowsTheErrorScreen()
        {
            var phone = TestPhone.SignedIn(_api).Type("OpenRebateCommand", "UpdateMedicareDetailsCommand", "CardNumber = 3123456721", "HasAccepted = true", "UpdateCommand");
            Assert.Equal("Please enter a valid Medicare card number.", phone.Screen<RebateUpdateMedicareViewModel>().CardNumberErrorMessage);

            // With a card expiry already in the past entered on the review, the submitted
            // declaration must end on the error screen.
            phone.Type("back").Type(ToReview).Type("MedicareDetails.ExpiryDate = 01/2020", "RebateDeclarationAccepted = true", "SubmitCommand");
            Assert.IsType<RebateDeclarationErrorViewModel>(phone.Top);
        }

        [Fact]
        public void AnImpossibleExpiryOrAMissingNameIsRefusedOnEachMedicareScreen()
        {
            const string expiryError = "Please enter a valid Medicare card expiry date.";
            var phone = TestPhone.SignedIn(_api).Type("OpenRebateCommand", "UpdateMedicareDetailsCommand", "ExpiryDate = 1/20271", "HasAccepted = true", "UpdateCommand");
            Assert.Equal(expiryError, phone.Screen<RebateUpdateMedicareViewModel>().ExpiryDateErrorMessage);

            // The name on the declaration's own Medicare step is set with "Name = null", and the
            // step must refuse to go on.
            phone.Type("back", "RegisterCommand", "NextCommand", "NextCommand", "NextCommand", "Name = null", "HasAccepted = true", "NextCommand");
            Assert.Equal("Please enter the name as it appears on the Medicare card.", phone.Screen<RebateDeclarationMedicareViewModel>().NameErrorMessage);
            // Said holds only what the previous Type call printed, so this checks only the steps
            // just typed for an app error.
            Assert.DoesNotContain("app error", phone.Said);

            phone.Type("Name = SAM TAYLOR", "NextCommand", "NextCommand", "NextCommand", "UpdateMedicareDetailsCommand", "ExpiryDate = 1/20271", "HasAccepted = true", "UpdateCommand");
            // This is the second Medicare editor, reached from the review. It is a different
            // screen type from the one above but must give the same expiry error.
            Assert.Equal(expiryError, phone.Screen<RebateDeclarationUpdateMedicareViewModel>().ExpiryDateErrorMessage);
            phone.Type("back"); // the review awaits this editor's result; no result stays pending after the test
        }
    }
}
