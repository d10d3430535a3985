/*
 * Unknown is 0, so an unset ContentBlockType reads as Unknown.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum ContentBlockType
    {
        Unknown,
        NoBenefits,
        MemberNoBenefits
    }
}
