/*
 * Five claim states, numbered 0 for Received through 4 for Cancelled in declaration order.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public enum ClaimStatus
    {
        Received,
        Assessed,
        Verified,
        Paid,
        Cancelled
    }
}
