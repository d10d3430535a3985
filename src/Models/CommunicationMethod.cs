/*
 * None is 2, so default(CommunicationMethod) is Email, not None.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum CommunicationMethod
    {
        Email,
        Sms,
        None
    }
}
