/*
 * The current password and the new one for a password change.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class UpdatePasswordRequest
    {
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
