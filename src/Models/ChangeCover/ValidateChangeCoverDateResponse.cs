/*
 * Answer to a cover-change date check: whether the change is allowed.
 */
namespace Fusion.MobileHealthFund.Core.Models.ChangeCover
{
    public class ValidateChangeCoverDateResponse
    {
        public bool CanChangeCover { get; set; }
    }
}
