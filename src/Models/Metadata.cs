/*
 * Holds text and contact strings: terms and conditions, a phone number, contact and feedback email
 * addresses, a website URL and a forgot-password URL.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class Metadata
    {
        public string TermsAndConditions { get; set; }

        public string HealthFunContactPhoneNumber { get; set; }

        public string HealthFundContactEmailAddress { get; set; }

        public string HealthFundWebsiteUrl { get; set; }

        public string HealthFundAppFeedbackEmailAddress { get; set; }

        public string ForgotPasswordUrl { get; set; }
    }
}
