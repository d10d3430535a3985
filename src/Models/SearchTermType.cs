/*
 * Unknown (0, the default), ClinicalCategory or Speciality search term.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum SearchTermType
    {
        Unknown,
        ClinicalCategory,
        Speciality
    }
}
