/*
 * The concrete ISelectableItem, holding only a Name.
 */
using System.Diagnostics.CodeAnalysis;

namespace Fusion.MobileHealthFund.Core.Models
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class SelectableItem : ISelectableItem
    {
        public string Name { get; set; }
    }
}
