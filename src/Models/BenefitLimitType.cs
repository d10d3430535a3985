/*
 * Two benefit limit types: Benefit is 0 and the default, Service is 1.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum BenefitLimitType
    {
        Benefit,
        Service
    }
}
