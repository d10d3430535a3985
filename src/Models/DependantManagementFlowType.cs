/*
 * None is 0 and the default; four flow kinds follow it.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum DependantManagementFlowType
    {
        None,
        StudentDeclaration,
        TransferCover,
        FamilyCover,
        Browsing,
    }
}
