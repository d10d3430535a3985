/*
 * Relationship reference item made up of a code, a description, a relationship type and which
 * sexes it applies to.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models.AddPeople
{
    public class Relationship
    {
        public string Code { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The enum is serialized as its name string rather than as a number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public RelationshipType RelationshipType { get; set; }
        public bool IsMale { get; set; }
        public bool IsFemale { get; set; }
    }
}
