/*
 * Unknown is 0, so an unset BiometricType reads as Unknown.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum BiometricType
    {
        Unknown,
        FaceId,
        Fingerprint,
        TouchId
    }
}
