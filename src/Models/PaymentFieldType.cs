/*
 * Six payment form fields: card number, expiry month and year, CVV, holder name and reference id.
 * CreditCardNumber is 0.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public enum PaymentFieldType
    {
        CreditCardNumber,
        CreditCardExpiryMonth,
        CreditCardExpiryYear,
        Cvv,
        CardHolderName,
        ReferenceId
    }
}
