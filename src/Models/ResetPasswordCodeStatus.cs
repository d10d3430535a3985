/*
 * Invalid is 0, the default; the members match PasswordCodeStatus in order.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public enum ResetPasswordCodeStatus
    {
        Invalid,
        Valid,
        Expired,
        TooManyRequests
    }
}
