/*
 * Ten entry icons, with None at 0; ICreditCardHelper.ValidateCreditCardType returns this type.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum EntryIconType
    {
        None,
        HiddenPassword,
        VisiblePassword,
        Date,
        Picker,
        VisaCard,
        MasterCard,
        Clear,
        ScanCamera,
        Editor,
    }
}
