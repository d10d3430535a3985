/*
 * Reports whether the password change was verified, plus a remember-MFA token.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class RegisterSubmissionResponse
    {
        public bool PasswordChangeVerified { get; set; }
        public string RememberMfaToken { get; set; }
    }
}
