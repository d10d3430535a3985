/*
 * Carries only the contribution frequency being requested.
 */
using System.Diagnostics.CodeAnalysis;

namespace Fusion.MobileHealthFund.Core.Models
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class UpdateContributionFrequencyRequest
    {
        public ContributionFrequency Frequency { get; set; }
    }
}
