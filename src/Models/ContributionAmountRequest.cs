/*
 * Asks for a contribution amount; the frequency may be left null.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class ContributionAmountRequest
    {
        public ContributionFrequency? Frequency { get; set; }
    }
}
