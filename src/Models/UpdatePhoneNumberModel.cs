/*
 * A phone number and whether to also save it to the membership.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class UpdatePhoneNumberModel
    {
        public PhoneNumber PhoneNumber { get; set; }
        public bool ShouldSaveToMembership { get; set; }
    }
}
