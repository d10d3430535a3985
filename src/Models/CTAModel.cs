/*
 * Plain data for a prompt with a title, message, button text and a URL.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class CTAModel
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string ButtonText { get; set; }
        public string Url { get; set; }
    }
}
