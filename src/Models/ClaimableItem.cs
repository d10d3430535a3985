namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// Code and display name pair, both plain strings with no validation.
    /// </summary>
    public class ClaimableItem
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
