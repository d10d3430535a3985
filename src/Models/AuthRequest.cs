/*
 * A plain set of string fields for an authentication request. Which fields are filled varies by
 * GrantType, and none of them are checked here.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class AuthRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string RefreshToken { get; set; }
        public string GrantType { get; set; }
        public string MfaToken { get; set; }
        public string OobCode { get; set; }
        public string BindingCode { get; set; }
        public string RememberMfaToken { get; set; }
    }
}
