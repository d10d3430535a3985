/*
 * A plain pair of a code and a description, with no behaviour.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class MembershipClass
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
