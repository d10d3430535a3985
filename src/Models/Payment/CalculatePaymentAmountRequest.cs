/*
 * Request carrying the paid-to date for which an amount is calculated.
 */
using System;
namespace Fusion.MobileHealthFund.Core.Models.Payment
{
    public class CalculatePaymentAmountRequest
    {
        public DateTime PaidTo { get; set; }
    }
}
