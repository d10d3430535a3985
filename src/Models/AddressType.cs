/*
 * Two address kinds, Home and Postal, each tagged with its own LocalizedDescription string.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public enum AddressType
    {
        [LocalizedDescription("HomeAddress")]
        Home,

        [LocalizedDescription("PostalAddress")]
        Postal
    }
}
