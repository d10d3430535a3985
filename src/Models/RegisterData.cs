/*
 * Adds a nullable register-code status to ResetPasswordData.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class RegisterData : ResetPasswordData
    {
        public PasswordCodeStatus? RegisterCodeStatus { get; set; }
    }
}
