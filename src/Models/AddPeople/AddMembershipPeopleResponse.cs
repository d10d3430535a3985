/*
 * Result of adding people: success, a delayed-update flag, an optional arrears amount and an error
 * message.
 */
namespace Fusion.MobileHealthFund.Core.Models.AddPeople
{
    public class AddMembershipPeopleResponse
    {
        public bool IsSuccess { get; set; }

        public bool DelayedUpdate { get; set; }

        public double? ArrearsAmount { get; set; }

        public string ErrorMessage { get; set; }
    }
}
