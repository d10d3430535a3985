/*
 * One claimable service: class and service codes, effective date, description and whether it is a
 * body part.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Fusion.MobileHealthFund.Core.Models
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class Service
    {
        public string ServiceClassCode { get; set; }
        public string ServiceCode { get; set; }
        public DateTime EffectiveDate { get; set; }
        public string Description { get; set; }
        public bool IsBodyPart { get; set; }
    }
}
