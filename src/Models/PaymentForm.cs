/*
 * Describes a form by its action URL, a list of fields and an accept message.
 */
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class PaymentForm
    {
        public string ActionUrl { get; set; }

        public IList<PaymentFormField> Fields { get; set; }

        public string AcceptMessage { get; set; }
    }
}
