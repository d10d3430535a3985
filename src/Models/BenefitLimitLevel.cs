/*
 * Two benefit limit levels: Person is 0 and the default, Membership is 1.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum BenefitLimitLevel
    {
        Person,
        Membership
    }
}
