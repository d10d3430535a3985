/*
 * Seven cover-related callback kinds; TransferCover is 0, so it is the default.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum CallbackType
    {
        TransferCover,
        ExtendedCover,
        EndCover,
        HospitalCover,
        ExtrasCover,
        CoverReview,
        ChangeCover
    }
}
