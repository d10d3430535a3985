/*
 * Describes a cover change from adding people: new rates, contribution amount, frequency
 * (serialized as its enum name), membership class and the people it covers.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models.AddPeople
{
    public class AddMembershipPeopleCoverDetail
    {
        public DateTime EffectiveDate { get; set; }
        public string HealthRateCode { get; set; }
        public string OtherRateCode { get; set; }
        public double NewContributionAmount { get; set; }
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ContributionFrequency NewContributionFrequency { get; set; }
        public string MembershipClassCode { get; set; }
        public string MembershipClassName { get; set; }
        public List<AddMembershipPeoplePerson> People { get; set; }

        /// <summary>
        /// Gives "From " plus the date as two-digit day, two-digit month and four-digit year; in a
        /// custom format the slash becomes the current culture's date separator.
        /// </summary>
        public string GetEffectiveDateString()
        {
            return "From " + $"{EffectiveDate:dd/MM/yyyy}";
        }
    }
}
