/*
 * Request body carrying a single verification code as a string.
 */
namespace Fusion.MobileHealthFund.Core.Models.PersonVerification
{
    public class PersonVerificationRequest
    {
        public string Code { get; set; }
    }
}
