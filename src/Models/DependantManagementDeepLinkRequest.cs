/*
 * Requests a dependant management flow, optionally for one person.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class DependantManagementDeepLinkRequest
    {
        public int? PersonId { get; set; }

        public DependantManagementFlowType FlowType { get; set; }
    }
}
