/*
 * None (0, the default), two preset month ranges, or Custom.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum DateSearchType
    {
        None,
        Last6Months,
        Last12Months,
        Custom
    }
}
