/*
 * Represents a claim with its provider, service and optional ancillary, hospital and medical
 * details, plus display helpers. The JsonIgnore members are derived or set on the client and never
 * read from or written to JSON. EffectiveType decides the claim category from which detail object
 * is present. TabelRowSVGForWeb combines that category with whether the claim is paid to pick an
 * icon name.
 */
using System;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class Claim
    {
        public string ClaimId { get; set; }
        public int PersonId { get; set; }
        public DateTime ReceivedDate { get; set; }
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ClaimStatus Status { get; set; }
        public DateTime ClaimStatusEffectiveDate { get; set; }
        public DateTime ServiceDate { get; set; }
        public short NumberOfServices { get; set; }
        public decimal Fee { get; set; }
        public bool IsFeePaidByClaimant { get; set; }
        public decimal BenefitAmount { get; set; }

        public Provider Provider { get; set; }
        public Service Service { get; set; }
        public ClaimAncillary Ancillary { get; set; }
        public ClaimHospital Hospital { get; set; }
        public ClaimMedical Medical { get; set; }

        [JsonIgnore]
        public string PersonName { get; set; }
        [JsonIgnore]
        public string ServiceDateShortText => ServiceDate.ToString("d MMM yyyy");
        /// <summary>
        /// Example: Fee 12.5 gives "$12.50". The decimal separator follows the current culture.
        /// </summary>
        [JsonIgnore]
        public string FeeDisplayText => $"${Fee:0.00}";
        /// <summary>
        /// The checks run in a fixed order. Ancillary wins first, becoming Dental when the service
        /// class code is "D", then Hospital, and anything else is Medical. A null Service still
        /// yields Ancillary, and this getter never returns Ambulance.
        /// </summary>
        [JsonIgnore]
        public ClaimEffectiveType EffectiveType
        {
            get
            {
                if (Ancillary != null)
                {
                    if (Service?.ServiceClassCode == "D")
                    {
                        return ClaimEffectiveType.Dental;
                    }

                    return ClaimEffectiveType.Ancillary;
                }
                if (Hospital != null)
                {
                    return ClaimEffectiveType.Hospital;
                }

                return ClaimEffectiveType.Medical;
            }
        }
        [JsonIgnore]
        public string Reference { get; set; }
        [JsonIgnore]
        public DateTime? DateSubmittedUtc { get; set; }
        /// <summary>
        /// A null UTC value stays null. Otherwise it is converted to the device's local time zone.
        /// </summary>
        [JsonIgnore]
        public DateTime? DateSubmittedLocal => DateSubmittedUtc?.ToLocalTime();
        /// <summary>
        /// "d" is the current culture's short date pattern. The result is an empty string when
        /// there is no submitted date.
        /// </summary>
        [JsonIgnore]
        public string DateSubmittedLocalString => DateSubmittedLocal?.ToString("d") ?? string.Empty;
        [JsonIgnore]
        public string FeeText => $"${Fee:0.00}";

        [JsonIgnore]
        public string TabelRowSVGForWeb
        {
            get 
            {
                // Only Paid uses the plain icon names. Every other status gets the "_pending"
                // variant of the same category.
                if (Status == ClaimStatus.Paid)
                {
                    switch (EffectiveType)
                    {
                        case ClaimEffectiveType.Ancillary:
                            return "display_ancillary_small";
                        case ClaimEffectiveType.Medical:
                            return "display_medical_small";
                        case ClaimEffectiveType.Hospital:
                            return "display_hospital_small";
                        case ClaimEffectiveType.Dental:
                            return "display_dental_small";
                        case ClaimEffectiveType.Ambulance:
                            return "display_ambulance_small";
                        // Reached only for enum values without a named case.
                        default:
                            return "placeholder";
                    }
                }
                else
                {
                    switch (EffectiveType)
                    {
                        case ClaimEffectiveType.Ancillary:
                            return "display_ancillary_small_pending";
                        case ClaimEffectiveType.Medical:
                            return "display_medical_small_pending";
                        case ClaimEffectiveType.Hospital:
                            return "display_hospital_small_pending";
                        case ClaimEffectiveType.Dental:
                            return "display_dental_small_pending";
                        case ClaimEffectiveType.Ambulance:
                            return "display_ambulance_small_pending";
                        default:
                            return "placeholder";
                    }
                }
            }
        }
    }
}
