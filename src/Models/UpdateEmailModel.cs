/*
 * An email address and whether to also save it to the membership.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class UpdateEmailModel
    {
        public string EmailAddress { get; set; }
        public bool ShouldSaveToMembership { get; set; }
    }
}
