/*
 * Two reasons; StudentDeclarationRenewal is 0, so it is the default.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum DependantManagementReason
    {
        StudentDeclarationRenewal,
        CoverExpiring,
    }
}
