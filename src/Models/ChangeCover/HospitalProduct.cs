/*
 * One hospital product option within a group, with its excess, codes, price and frequency, and
 * flags for whether it is current or real.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models.ChangeCover
{
    public class HospitalProduct : Product
    {
        public string Excess { get; set; }

        public string HealthRateCode { get; set; }

        public string HospitalCode { get; set; }

        public bool IsCurrent { get; set; }

        public bool IsReal { get; set; }

        public double NetAmount { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ContributionFrequency Frequency { get; set; }

        /// <summary>
        /// Returns the same value as Excess and is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public string ExcessString => Excess;
    }
}
