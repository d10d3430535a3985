namespace Fusion.MobileHealthFund.Core.Models
{
    public class RebateDeclarationResponse
    {
        /// <summary>
        /// Null when the new contribution is not known yet.
        /// </summary>
        public decimal? ContributionAmount { get; set; }
        public ContributionFrequency? ContributionFrequency { get; set; }
    }
}
