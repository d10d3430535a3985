/*
 * Groups a list of BenefitLimit items under a speciality code, name and disclaimer.
 * LimitCodeToShow is excluded from JSON serialization.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class BenefitLimitSpeciality
    {
        public IList<BenefitLimit> BenefitLimits { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Disclaimer { get; set; }
        [JsonIgnore]
        public string LimitCodeToShow { get; set; }
    }
}
