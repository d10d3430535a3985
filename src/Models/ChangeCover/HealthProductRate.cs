/*
 * One dated rate for a pair of rate codes. Here the frequency is a plain string, not the
 * ContributionFrequency enum.
 */
using System;
namespace Fusion.MobileHealthFund.Core.Models.ChangeCover
{
    public class HealthProductRate
    {
        public string HealthRateCode { get; set; }

        public string OtherRateCode { get; set; }

        public DateTime EffectiveDate { get; set; }

        public string Frequency { get; set; }

        public decimal NetAmount { get; set; }
    }
}
