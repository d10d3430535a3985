/*
 * Outcome of a payment: a message, a success flag, a reference id, the list of receipt recipients,
 * an Information value and a DelayedUpdate flag.
 */
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class PaymentResult
    {
        public string Message { get; set; }
        
        public bool IsSuccess { get; set; }

        public string ReferenceId { get; set; }

        public IList<string> ReceiptSentTo { get; set; }

        public Information Information { get; set; }
        public bool DelayedUpdate { get; set; }
    }
}
