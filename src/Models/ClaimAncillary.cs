/*
 * Carries the ancillary part of a claim: one body part code.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class ClaimAncillary
    {
        public string BodyPartCode { get; set; }
    }
}
