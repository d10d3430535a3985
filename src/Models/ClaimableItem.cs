namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// Code and display name pair, both plain strings with no validation, and whether the item is
    /// the one chosen on the claimable services screen.
    /// </summary>
    public class ClaimableItem
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
    }
}
