/*
 * Carries the returned contribution amount as a decimal.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class ContributionAmountResponse
    {
        public decimal Amount { get; set; }
    }
}
