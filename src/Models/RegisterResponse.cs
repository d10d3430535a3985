/*
 * Carries back the Communication returned for a registration.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class RegisterResponse
    {
        public Communication Communication { get; set; }
    }
}
