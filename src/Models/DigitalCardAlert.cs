/*
 * Digital-card alert with content, an update time, a style and a content-based identifier.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class DigitalCardAlert
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public DateTimeOffset DateUpdated { get; set; }

        public AlertStyle Style { get; set; }

        // compare 2 published alert for insignificant difference
        public int GetUniqueIdentifier()
        {
            // unchecked lets the multiply-and-add wrap on overflow instead of throwing.
            // DateUpdated and Style are left out, so two alerts differing only in those get the
            // same value.
            unchecked
            {
                var result = 13;
                result = (result * 7) + Title.GetHashCode();
                result = (result * 7) + Text.GetHashCode();

                return result;
            }
        }
    }
}
