/*
 * Adds a Communication and a device platform string to MembershipVerification.
 */
namespace Fusion.MobileHealthFund.Core.Models {
  public class RegisterRequest : MembershipVerification {
    public Communication Communication { get; set; }
    public string DevicePlatform { get; set; }
  }
}
