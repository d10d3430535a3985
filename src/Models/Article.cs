/*
 * Article data for display. DateString converts Date to local time before formatting it as
 * two-digit day, abbreviated month and four-digit year.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class Article
    {
        public string Title { get; set; }
        public string Summary { get; set; }
        public DateTimeOffset Date { get; set; }
        public Uri Link { get; set; }
        public Uri Image { get; set; }


        public string DateString => Date.LocalDateTime.ToString("dd MMM yyyy");
    }
}
