/*
 * None (0, the default) or suggestion, issue or general feedback.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum FeedbackType
    {
        None,
        Suggestion,
        Issue,
        General
    }
}
