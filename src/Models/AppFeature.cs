/*
 * Unknown comes first at 0, so an unset AppFeature reads as Unknown.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum AppFeature
    {
        Unknown,
        Inbox,
        SignIn,
        Register,
        ClaimsHistory,
        SubmitClaim,
        BenefitLimits
    }
}
