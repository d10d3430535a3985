/*
 * A selectable claim type that equals another by Code alone.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class ClaimType : ISelectableItem
    {
        public string Code { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Only Code is compared, so two items with the same Code but different names are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ClaimType item && item.Code == Code;
        }

        public override int GetHashCode()
        {
            // Derived from Code, matching the equality rule.
            return Code?.GetHashCode() ?? 0;
        }
    }
}
