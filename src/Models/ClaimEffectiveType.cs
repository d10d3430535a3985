/*
 * Five claim categories with implicit values 0 to 4; Ancillary is first and the default.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public enum ClaimEffectiveType
    {
        Ancillary,
        Medical,
        Hospital,
        Dental,
        Ambulance
    }
}
