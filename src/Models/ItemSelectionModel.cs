/*
 * Holds a list of selectable items together with the one currently chosen.
 */
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class ItemSelectionModel
    {
        public ISelectableItem SelectedItem { get; set; }

        public IList<ISelectableItem> Items { get; set; }
    }
}
