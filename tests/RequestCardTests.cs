/*
 * Orders replacement cards for two chosen people and checks that exactly one order reaches the
 * API.
 */
using Fusion.MobileHealthFund.Core.ViewModels.Membership;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [Collection("app")]
    public class RequestCardTests
    {
        readonly ApiStandIn _api;

        public RequestCardTests(ApiStandIn api) => _api = api;

        [Fact]
        public void CardsAreOrderedForTheChosenPeople()
        {
            var phone = TestPhone.SignedIn(_api).Type("tap Membership", "tap Request card", "NextCommand");
            Assert.Equal("Please select an option.", phone.Screen<RequestCardViewModel>().ErrorText);

            var orders = _api.Requests("POST /api/v1/Membership/RequestCard");
            phone.Type("People.2.RequestCard = true", "People.3.RequestCard = true", "NextCommand");
            Assert.Equal(2, phone.Screen<RequestCardSummaryViewModel>().People.Count);

            phone.Type("PlaceOrderCommand");
            Assert.IsType<RequestCardSuccessViewModel>(phone.Top);
            Assert.Equal(orders + 1, _api.Requests("POST /api/v1/Membership/RequestCard"));
        }
    }
}
