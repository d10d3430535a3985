using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// One income tier of the government rebate. IsSelected marks the tier shown as chosen in
    /// the list and is not part of the JSON.
    /// </summary>
    public class RebateIncomeTier
    {
        public int TierId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The income range of the tier, e.g. "$97,001 - $113,000".
        /// </summary>
        public string Description { get; set; }
        public decimal RebatePercentage { get; set; }
        [JsonIgnore]
        public bool IsSelected { get; set; }
    }
}
