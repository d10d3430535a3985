namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// The provider on a claim. No member of it is read by the app, so it has none.
    /// </summary>
    public class Provider
    {
    }
}
