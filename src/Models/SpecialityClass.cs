/*
 * A speciality class code, its description and the claim type code it belongs to.
 */
using System.Diagnostics.CodeAnalysis;

namespace Fusion.MobileHealthFund.Core.Models
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class SpecialityClass
    {
        public string SpecialityClassCode { get; set; }
        public string Description { get; set; }
        public string ClaimTypeCode { get; set; }
    }
}
