/*
 * Three card colours; Green is 0, so default(MedicareCardColor) is Green.
 */
namespace Fusion.MobileHealthFund.Core.Models.AddPeople
{
    public enum MedicareCardColor
    {
        Green,
        Blue,
        Yellow
    }
}
