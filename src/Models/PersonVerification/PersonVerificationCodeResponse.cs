/*
 * Reply with a contact string and a nullable communication method that may be absent.
 */
namespace Fusion.MobileHealthFund.Core.Models.PersonVerification
{
    public class PersonVerificationCodeResponse
    {
        public CommunicationMethod? Method { get; set; }

        public string Contact { get; set; }
    }
}
