/*
 * Maximum payment amount response: the amount, a number of months and a date.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models.Payment
{
    public class CalculateMaximumPaymentAmountResponse
    {
        public decimal Amount { get; set; }
        public int NumberOfMonths { get; set; }
        public DateTime Date { get; set; }
    }
}
