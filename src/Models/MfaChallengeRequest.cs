/*
 * Request body with a challenge type, an authenticator id and an MFA token.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class MfaChallengeRequest
    {
        public string ChallengeType { get; set;}
        public string AuthenticatorId { get; set;}
        public string MfaToken { get; set;}
    }
}
