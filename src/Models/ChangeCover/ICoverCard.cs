namespace Fusion.MobileHealthFund.Core.Models.ChangeCover
{
    /// <summary>
    /// Marks the change-cover screens that show products as selectable cards (hospital and
    /// extras). Nothing calls through it, so it has no members.
    /// </summary>
    public interface ICoverCard
    {
    }
}
