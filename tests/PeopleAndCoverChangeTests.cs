using System;
using System.Linq;
using Fusion.MobileHealthFund.Core.ViewModels.Dependant;
using Fusion.MobileHealthFund.Core.ViewModels.Membership;
using Fusion.MobileHealthFund.Core.ViewModels.Membership.AddPeople;
using Fusion.MobileHealthFund.Core.ViewModels.Membership.UpdateCover;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [Collection("app")]
    public class PeopleAndCoverChangeTests
    {
        /// <summary>
        /// Gives a date offset from today in yyyy-MM-dd form; Day(-10) is ten days ago and Day(7)
        /// is a week ahead.
        /// </summary>
        static string Day(int days) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");

        [Fact]
        public void EndCoverRequestForADependantIsReceived()
        {
            using var api = new ApiStandIn();
            var phone = TestPhone.SignedIn(api).Type("tap Membership", "tap People covered", "ViewDependantCoverageCommand 3", "EndCoverCommand");
            Assert.IsType<DependantEndCoverViewModel>(phone.Top);

            phone.Type("BackToPeopleCoveredCommand", "ViewDependantCoverageCommand 3");
            // Opening the same dependant again after the end-cover request must show the callback
            // message.
            Assert.True(phone.Screen<DependantCoverageViewModel>().ShowCallbackMessage);
        }

        [Fact]
        public void ARefusedStartDateShowsTheError_TheChosenCoverIsQuotedAndTaken()
        {
            using var api = new ApiStandIn();
            // A start date 45 days out must land on the error screen. Going back and entering 7
            // days out moves on to choosing cover.
            var phone = TestPhone.SignedIn(api).Type("PolicyCommand", "ChangeCoverCommand", "NextCommand", "EffectiveDate = " + Day(45), "NextCommand");
            Assert.IsType<UpdateCoverErrorViewModel>(phone.Top);

            // After the hospital is changed to HTOP, the extras screen must still mark XTOP as the
            // current product and preselect it. XTOP matches the seeded policy's HMID-XTOP rate
            // code.
            phone.Type("back", "EffectiveDate = " + Day(7), "NextCommand", "SelectCoverCommand TOP", "ChangeCoverRequestHelper.SelectedHospitalCode = HTOP", "NextCommand");
            var extras = phone.Screen<ChooseExtrasCoverViewModel>();
            Assert.Equal("XTOP", extras.ExtrasProducts.Single(p => p.IsCurrent).Code);
            Assert.Equal("XTOP", extras.SelectedCoverId);

            phone.Type("SelectCoverCommand XMID", "NextCommand", "HasAccepted = true", "NextCommand");
            var review = phone.Screen<UpdateCoverReviewViewModel>();
            Assert.True(review.SuccessUpdated);
            phone.Type("BackToPolicyDetailCommand");
            // The review's premium text must equal the policy screen's contribution text with an
            // asterisk added. The rate code must now start with the newly chosen hospital and
            // extras codes.
            Assert.Equal(review.NewPremiumText, phone.Screen<PolicyViewModel>().Plan.ContributionText + "*");
            Assert.StartsWith("HTOP-XMID", phone.Screen<PolicyViewModel>().Plan.ProductRateCode);
        }

        [Fact]
        public void ANewbornIsReviewedAndAdded()
        {
            using var api = new ApiStandIn();
            // The birth date ten days ago makes this a newborn. The screens after the person
            // details are passed with NextCommand, and the terms are accepted before the final
            // step.
            var phone = TestPhone.SignedIn(api).Type("tap Membership", "tap People covered", "AddPeopleCommand", "NextCommand",
                "NewPerson.RelationshipTypeText = Son", "NewPerson.GenderText = Male", "NewPerson.TitleText = Master", "NewPerson.GivenName = Alex",
                "NewPerson.Surname = Taylor", "NewPerson.BirthDate = " + Day(-10), "NextCommand", "NextCommand", "HasAcceptedTerm = true", "NextCommand");
            Assert.True(phone.Screen<AddPeopleReviewViewModel>().SuccessUpdated);

            phone.Type("BackToPeopleCoveredCommand");
            Assert.Contains(phone.Screen<MembersViewModel>().Members, p => p.GivenName == "Alex");
        }

        [Fact]
        public void ADependantNoLongerTransferringFromAnotherFundReachesTheSummary()
        {
            using var api = new ApiStandIn();
            // A dependant born in 2008 without Medicare who is transferring from another fund must
            // be asked for the previous fund's details.
            var phone = TestPhone.SignedIn(api).Type("tap Membership", "tap People covered", "AddPeopleCommand", "SelectedType = Dependant", "NextCommand",
                "NewPerson.RelationshipTypeText = Son", "NewPerson.GenderText = Male", "NewPerson.TitleText = Mr", "NewPerson.GivenName = Alex", "NewPerson.Surname = Taylor",
                "NewPerson.BirthDate = 2008-01-01", "NewPerson.HaveMedicare = false", "NewPerson.TransferringHealthFund = true", "NextCommand");
            Assert.IsType<PreviousHealthFundDetailsViewModel>(phone.Top);

            // Going back and clearing the transfer flag must skip that screen and go straight to
            // the summary.
            phone.Type("back", "NewPerson.TransferringHealthFund = false", "NextCommand");
            Assert.IsType<SummaryOfNewPersonViewModel>(phone.Top);
        }
    }
}
