/*
 * Holds a membership's cover status, its people and two rebate flags, with Status read and written
 * in JSON as the enum member's name. The JsonIgnore members are worked out from People on each
 * read and are left out of JSON.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class Membership
    {
        public int MembershipId { get; set; }
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public CoverStatus Status { get; set; }
        public string StatusReasonCode { get; set; }
        public IList<Person> People { get; set; }
        public bool IsRebateDeclarationViewed { get; set; }
        public bool IsRebateRegistered { get; set; }
        [JsonIgnore]
        public Person PolicyHolder => People?.FirstOrDefault(p => p.IsPolicyHolder);
        [JsonIgnore]
        public Person Paterner => People?.FirstOrDefault(p => p.IsPartner);
        [JsonIgnore]
        public bool HasMultiplePeople => People != null && People.Count > 1;
        [JsonIgnore]
        public IList<Person> CoveredPeople => People?.Where(p => !p.NotCovered).ToList();
        [JsonIgnore]
        public bool HasMultipleCoveredPeople => People?.Count(p => !p.NotCovered) > 1;
    }
}
