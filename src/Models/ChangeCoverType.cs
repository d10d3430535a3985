/*
 * Hospital only, extras only or combined; HospitalOnly is 0, the default.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum ChangeCoverType
    {
        HospitalOnly,
        ExtraOnly,
        Combined
    }
}
