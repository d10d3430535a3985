/*
 * The input for a product quote: income tier, a flag for whether hospital cover has been held, the
 * hospital and extras codes, and the effective date.
 */
using System;
namespace Fusion.MobileHealthFund.Core.Models.ChangeCover
{
    public class MemberProductQuoteRequest
    {
        public int? IncomeTier { get; set; }
        public bool HasHadHospitalCoverSince { get; set; }
        public string HospitalCode { get; set; }
        public string ExtrasCode { get; set; }
        public DateTime EffectiveDate { get; set; }
    }
}
