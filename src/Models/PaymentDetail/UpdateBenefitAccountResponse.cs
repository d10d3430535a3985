/*
 * Response carrying the addresses a receipt was sent to.
 */
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models.PaymentDetail
{
    public class UpdateBenefitAccountResponse
    {
        public IList<string> ReceiptSentTo { get; set; }
    }
}
