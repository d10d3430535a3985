using System;

namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// The membership's plan: its rate code, contribution and paid-to dates. ProductRate is not
    /// sent by the server; DataService.GetPlan looks it up from ProductRateCode.
    /// </summary>
    public class Plan
    {
        public string ProductRateCode { get; set; }
        public ProductRate ProductRate { get; set; }
        public MembershipClass MembershipClass { get; set; }
        public decimal ContributionAmount { get; set; }
        public ContributionFrequency ContributionFrequency { get; set; }
        /// <summary>
        /// Contribution as display text, e.g. "$45.20 fortnightly".
        /// </summary>
        public string ContributionText { get; set; }
        public DateTime? DatePaidTo { get; set; }
        public DateTime? DateNextContribution { get; set; }
        public bool AllowImmediatePayments { get; set; }
        /// <summary>
        /// Null when no payment is on record.
        /// </summary>
        public PaymentRecord LastPayment { get; set; }
    }
}
