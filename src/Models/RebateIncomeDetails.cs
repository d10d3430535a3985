/*
 * The rebate income tiers on offer, the member's current tier if any, the income type and a
 * disclaimer.
 */
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class RebateIncomeDetails
    {
        public int? CurrentTier { get; set; }
        public IList<RebateIncomeTier> Tiers { get; set; }
        public string IncomeType { get; set; }
        public string Disclaimer { get; set; }
    }
}
