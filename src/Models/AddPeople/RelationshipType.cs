/*
 * Unknown is last, so default(RelationshipType) is PolicyHolder, not Unknown.
 */
namespace Fusion.MobileHealthFund.Core.Models.AddPeople
{
    public enum RelationshipType
    {
        PolicyHolder,
        Partner,
        Child,
        Unknown
    }
}
