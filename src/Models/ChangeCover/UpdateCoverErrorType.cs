/*
 * Three cover-update error kinds; Suspended is 0, so it is the default.
 */
namespace Fusion.MobileHealthFund.Core.Models.ChangeCover
{
    public enum UpdateCoverErrorType
    {
        Suspended,
        UpdateCoverInProcess,
        CanNotUpdateForThisPeriod
    }
}
