/*
 * Receipt options for payments: which of email and SMS receipts are offered and which start
 * selected. By default both are offered, email starts selected and SMS does not.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class FundPaymentSettings
    {
        public bool SmsReceiptDefault { get; set; } = false;

        public bool EmailReceiptEnabled { get; set; } = true;

        public bool SmsReceiptEnabled { get; set; } = true;
        
        public bool EmailReceiptDefault { get; set; } = true;
    }
}
