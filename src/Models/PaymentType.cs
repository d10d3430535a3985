/*
 * CreditCard (0, the default) or DirectDebit payment.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public enum PaymentType
    {
        CreditCard,
        DirectDebit
    }
}
