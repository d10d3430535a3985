/*
 * Payment form request: an optional amount and paid-to date, receipt methods serialised as the
 * enum name, an email address, a mobile number and a UseRedirect flag.
 */
using System;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class PaymentFormRequest
    {
        public decimal? Amount { get; set; }

        public DateTime? PaidTo { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public PaymentReceiptMethods ReceiptMethods { get; set; }

        public string EmailAddress { get; set; }

        public string MobileNumber { get; set; }

        public bool UseRedirect { get; set; }
    }
}
