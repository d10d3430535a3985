/*
 * Flags a dependant, by person ID, with a reason and an optional year.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class DependantManagementAlert
    {
        public int PersonId { get; set; }

        public DependantManagementReason Reason { get; set; }

        public int? Year { get; set; }
    }
}
