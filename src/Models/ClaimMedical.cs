/*
 * Holds a medical claim's schedule fee and benefit amount as decimals.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class ClaimMedical
    {
        public decimal ScheduleFee { get; set; }

        public decimal BenefitAmount { get; set; }
    }
}
