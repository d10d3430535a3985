/*
 * Work (0, the default), Mobile or Fax provider phone number.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum ProviderPhoneNumberType
    {
        Work,
        Mobile,
        Fax
    }
}
