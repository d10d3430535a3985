/*
 * Holds a title and message pair for informational content.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class Information
    {
        public string Title { get; set; }

        public string Message { get; set; }
    }
}
