/*
 * Male is 0, so default(Gender) is Male, not Unspecified.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public enum Gender
    {
        Male,
        Female,
        Unspecified
    }
}
