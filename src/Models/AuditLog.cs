/*
 * A plain pair of strings, an event name and a reference, with no validation.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class AuditLog
    {
        public string EventName { get; set; }
        public string Reference { get; set; }
    }
}
