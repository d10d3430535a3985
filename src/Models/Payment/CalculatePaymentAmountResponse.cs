/*
 * Response carrying the calculated payment amount as a decimal.
 */
namespace Fusion.MobileHealthFund.Core.Models.Payment
{
    public class CalculatePaymentAmountResponse
    {
        public decimal Amount { get; set; }
    }
}
