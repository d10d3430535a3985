/*
 * A plain token response: access and refresh tokens, token type, ExpiresIn as an int, and a
 * MembershipId that may be null.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class AuthResponse
    {
        public string Username       { get; set; }
        public string AccessToken    { get; set; }
        public string RefreshToken   { get; set; }
        public string TokenType      { get; set; }
        public int    ExpiresIn      { get; set; }
        public int?   MembershipId   { get; set; }
        public string RememberMfaToken { get; set; }
    }
}
