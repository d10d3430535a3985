/*
 * Health fund reference item made up of a code and a display name.
 */
namespace Fusion.MobileHealthFund.Core.Models.AddPeople
{
    public class HealthFund
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
