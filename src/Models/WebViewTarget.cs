/*
 * Four web view targets; BenefitLimits is 0, so it is the default.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum WebViewTarget
    {
        BenefitLimits,
        ViewEnquiries,
        SubmitEnquiry,
        ViewProductSheet
    }
}
