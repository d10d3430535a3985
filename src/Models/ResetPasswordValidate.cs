/*
 * A username and code pair that is sent to validate a reset code.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class ResetPasswordValidate
    {
        public string Username { get; set; }
        public string Code { get; set; }
    }
}
