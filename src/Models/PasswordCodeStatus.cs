/*
 * Same four members in the same order as ResetPasswordCodeStatus; Invalid is 0.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public enum PasswordCodeStatus
    {
        Invalid,
        Valid,
        Expired,
        TooManyRequests
    }
}
