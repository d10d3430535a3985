using System.Linq;
using Fusion.MobileHealthFund.Core.ViewModels.Membership;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [Collection("app")]
    public class PolicyAndCoverTests
    {
        readonly ApiStandIn _api;

        public PolicyAndCoverTests(ApiStandIn api) => _api = api;

        /// <summary>The family member signed in, on the dashboard.</summary>
        [Fact]
        public void PolicyAndPeopleAreShown_ANameSearchStillFiltersTheNextPersonsLimits()
        {
            var phone = TestPhone.SignedIn(_api).Type("tap Membership", "tap Policy details");
            Assert.StartsWith("HMID-XTOP", phone.Screen<PolicyViewModel>().Plan.ProductRateCode);
            phone.Type("back", "tap People covered");
            Assert.Equal(4, phone.Screen<MembersViewModel>().Members.Count);

            // Searches limits for "dental" and then picks the second item in the member selection.
            // The filter must still hold for person 102: only the two dental limits remain.
            phone.Type("back", "back", "CoverCommand", "SearchCommand", "SearchText = dental", "SearchCommand", "MemberSelectionCommand", "ItemSelectedCommand 2");
            var cover = phone.Screen<CoverViewModel>();
            Assert.Equal(102, cover.SelectedPerson.PersonId);
            Assert.Equal(new[] { "General dental", "Major dental" }, cover.BenefitLimits.Select(l => l.Name));
            Assert.False(cover.EmptyLimits);
        }

        [Fact]
        public void ClosingASearchLeavesTheLimitsUsable_ClearingOneThatLeftNoLimitsShowsThemAgain()
        {
            var phone = TestPhone.SignedIn(_api).Type("CoverCommand", "SearchCommand", "back");
            // The captured CoverViewModel is asserted again after later commands. This holds only
            // while the same instance stays the latest CoverViewModel on the presenter.
            var cover = phone.Screen<CoverViewModel>();
            Assert.False(cover.IsBusy);

            phone.Type("SearchCommand", "SearchText = knee", "SearchCommand", "MemberSelectionCommand", "ItemSelectedCommand 2");
            // A "knee" search for that person leaves no limits, and clearing it must bring back
            // all 8.
            Assert.True(cover.EmptyLimits);

            phone.Type("ClearSearchCommand");
            Assert.Equal(8, cover.BenefitLimits.Count);
            Assert.False(cover.EmptyLimits);
        }
    }
}
