/*
 * Carries no fields, so it serializes as an empty object.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class EndCoverRequest
    {
    }
}
