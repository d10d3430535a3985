/*
 * Reports whether the reset password change was verified.
 */
namespace Fusion.MobileHealthFund.Core.Models {
  public class ResetPasswordSubmissionResponse {
    public bool PasswordChangeVerified { get; set; }
  }
}
