/*
 * A block of displayed content: title, text, a link with a button label, and an image with alt
 * text and a left-or-right position.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class ContentBlock
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public string Url { get; set; }

        public string ButtonLabel { get; set; }

        public string Image { get; set; }

        public string ImageAltText { get; set; }

        public bool ImageOnLeft { get; set; }
    }
}
