/*
 * Requires only a read-only Name string from anything selectable.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public interface ISelectableItem
    {
        string Name { get; }
    }
}
