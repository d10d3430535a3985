/*
 * A plain benefit record. It holds limit code, type and level as strings, start and end dates, and
 * decimal claimable and claimed amounts, with no derived values or checks.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class Benefit
    {
        public string BenefitLimitCode { get; set; }
        public string BenefitLimitType { get; set; }
        public string BenefitLimitLevel { get; set; }
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal ClaimableAmount { get; set; }
        public decimal ClaimedAmount { get; set; }
        public string RelatedBenefitLimitStatuses { get; set; }
    }
}
