/*
 * Reports whether the password change was verified.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class UpdatePasswordResponse
    {
        public bool PasswordChangeVerified { get; set; }
    }
}
