/*
 * Adds nothing and reuses MembershipVerification's members as-is.
 */
namespace Fusion.MobileHealthFund.Core.Models {
  public class ResetPasswordCommunicationRequest : MembershipVerification {
  }
}
