/*
 * Response carrying the calculated paid-to date.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models.Payment
{
    public class CalculatePaidToDateResponse
    {
        public DateTime PaidTo { get; set; }
    }
}
