/*
 * Four severities; Error is 0, so default(MessageSeverity) is Error.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum MessageSeverity
    {
        Error,
        Override,
        Warning,
        Information
    }
}
