/*
 * Response body carrying a single token string after verification.
 */
namespace Fusion.MobileHealthFund.Core.Models.PersonVerification
{
    public class PersonVerificationResponse
    {
        public string Token { get; set; }
    }
}
