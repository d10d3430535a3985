/*
 * Included (0, the default), Excluded or Restricted cover for a clinical category.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public enum ClinicalCategoryCoverStatus
    {
        Included,
        Excluded,
        Restricted
    }
}
