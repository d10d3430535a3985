/*
 * The updated income tier plus an optional new contribution amount and frequency. Either may be
 * null.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class UpdateRebateIncomeTierResponse
    {
        public RebateIncomeTier IncomeTier { get; set; }
        public decimal? ContributionAmount { get; set; }
        public ContributionFrequency? ContributionFrequency { get; set; }
    }
}
