/*
 * A titled block of text with an integer SortOrder.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class Paragraph
    {
        public int SortOrder { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
    }
}
