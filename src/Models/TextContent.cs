using System;

namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// A block of app text loaded by content type (terms, privacy policy, help and the like).
    /// DateUpdated is compared with the stored acceptance date to decide whether changed terms
    /// must be accepted again. RefreshContent asks the help screen to load general help afresh.
    /// </summary>
    public class TextContent
    {
        public ContentType Type { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
        public DateTimeOffset DateUpdated { get; set; }
        public bool RefreshContent { get; set; }
    }
}
