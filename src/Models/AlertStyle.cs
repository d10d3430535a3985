/*
 * Four alert styles; Informational is 0, so it is the default value.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum AlertStyle
    {
        Informational,
        Warning,
        LightGreyInformational,
        OrangeWaring
    }
}
