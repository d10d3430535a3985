/*
 * Response carrying a challenge type, an OobCode and a BindingMethod, all as strings.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class MfaChallengeResponse
    {
        public string ChallengeType { get; set;}
        public string OobCode { get; set;}
        public string BindingMethod { get; set;}
    }
}
