/*
 * Per-person entry for a digital card: ids, a display name and a suspension flag.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class DigitalCardPeople
    {
        public int PersonId { get; set; }

        public string PatientId { get; set; }

        public string DisplyName { get; set; }

        public bool IsSuspended { get; set; }
    }
}
