/*
 * Bit flags: Email is 1 and Sms is 2, so both together equal 3.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using System;

namespace Fusion.MobileHealthFund.Core.Models
{
    [Flags]
    public enum PaymentReceiptMethods
    {
        None = 0,
        Email = 1 << 0,
        Sms = 1 << 1
    }
}
