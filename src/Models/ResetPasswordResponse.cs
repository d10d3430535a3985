/*
 * Carries back the Communication returned for a password reset request.
 */
namespace Fusion.MobileHealthFund.Core.Models {

  public class ResetPasswordResponse {
    public Communication Communication { get; set; }
  }
}
