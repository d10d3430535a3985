/*
 * Adds nothing to MembershipVerification and reuses its members as-is.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class RegisterCommunicationRequest : MembershipVerification
    {
    }
}
