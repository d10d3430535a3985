/*
 * Names the income tier to switch to by its id.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class UpdateRebateIncomeTierRequest
    {
        public int TierId { get; set; }
    }
}
