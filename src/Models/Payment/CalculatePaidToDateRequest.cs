/*
 * Request carrying a decimal amount for a paid-to-date calculation.
 */
namespace Fusion.MobileHealthFund.Core.Models.Payment
{
    public class CalculatePaidToDateRequest
    {
        public decimal Amount { get; set; }
    }
}
