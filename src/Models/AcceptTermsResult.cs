/*
 * Holds a single flag, HasAccepted, reporting the outcome of accepting terms.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class AcceptTermsResult
    {
        public bool HasAccepted { get; set; }
    }
}
