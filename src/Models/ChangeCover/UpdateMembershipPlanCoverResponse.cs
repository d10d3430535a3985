/*
 * Outcome of a cover update, with an optional arrears amount, paid-to date and next contribution
 * date.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models.ChangeCover
{
    public class UpdateMembershipPlanCoverResponse
    {
        public bool IsSucessful { get; set; }

        public bool DelayedUpdate { get; set; }

        public double? ArrearsAmount { get; set; }

        public DateTime? PaidToDate { get; set; }

        public DateTime? NextContribution { get; set; }
    }
}
