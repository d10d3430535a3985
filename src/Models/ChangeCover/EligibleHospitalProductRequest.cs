namespace Fusion.MobileHealthFund.Core.Models.ChangeCover
{
    /// <summary>
    /// What the hospital products offered when changing cover depend on.
    /// </summary>
    public class EligibleHospitalProductRequest
    {
        public bool HasHadHospitalCoverSince { get; set; }
        /// <summary>
        /// Rebate income tier; null when none is assigned.
        /// </summary>
        public int? IncomeTier { get; set; }
        public ChangeCoverType CoverType { get; set; }
    }
}
