/*
 * Plain data tying a product and membership id to a patient, a display name and an NFC flag.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class DigitalCardControl
    {
        public string ProductName { get; set; }

        public int MembershipId { get; set; }

        public string PatientId { get; set; }

        public string DisplyName { get; set; }

        public bool IsNfcEnabled { get; set; }
    }
}
