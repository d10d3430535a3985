/*
 * Adds nothing and reuses ResetPasswordValidate's Username and Code.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class RegisterValidate : ResetPasswordValidate
    {
    }
}
