/*
 * The current contribution frequency and amount, and the frequencies the member may switch to.
 */
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class UpdateContributionFrequencyModel
    {
        public ContributionFrequency Frequency { get; set; }
        public decimal Amount { get; set; }
        public IList<ContributionFrequency> ValidContributionFrequencies { get; set; }
    }
}
