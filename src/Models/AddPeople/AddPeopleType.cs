/*
 * Names three kinds of added person: newborn child, dependant, or spouse or partner.
 */
namespace Fusion.MobileHealthFund.Core.Models.AddPeople
{
    public enum AddPeopleType
    {
        NewbornChild,
        Dependant,
        SpouseOrPartner
    }
}
