/*
 * Cover change request: effective date, product rate code, optional income tier, hospital history
 * and terms flags, and hospital and extras codes.
 */
using System;

#pragma warning disable S1104 // Fields should not have public accessibility

namespace Fusion.MobileHealthFund.Core.Models.ChangeCover
{
    public class MembershipPlanCover
    {
        public DateTime EffectiveDate { get; set; }

        public string ProductRateCode { get; set; }

        public int? IncomeTier { get; set; }

        public bool HasHadHospitalCoverSince { get; set; }

        public bool TermsAccepted { get; set; }

        public string HospitalCode { get; set; }

        public string ExtrasCode { get; set; }
    }
}
