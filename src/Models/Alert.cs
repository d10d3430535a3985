using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class Alert
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public Uri Link { get; set; }
        public bool IsPersisted { get; set; }
        public string MinVersion { get; set; }
        public string MaxVersion { get; set; }
        public string Platforms { get; set; }
        public DateTimeOffset DateUpdated { get; set; }
        public DateTimeOffset? DateFrom { get; set; }
        public DateTimeOffset? DateTo { get; set; }
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public AlertStyle Style { get; set; }

        /// <summary>
        /// Combines the Title, Text and Link hashes, seeded with 13 * 7 = 91. Title and Text must
        /// not be null; a null Link contributes 0. Arithmetic wraps in the default unchecked
        /// context. The id is stored across runs, so the hashes are of the characters (the runtime's
        /// string hash changes from run to run).
        /// </summary>
        public int GetUniqueIdentifier()
        {
            static int Hash(string text) => text.Aggregate(17, (hash, c) => hash * 31 + c);
            return
                ((13 * 7
                + Hash(Title)) * 7
                + Hash(Text)) * 7
                + (Link == null ? 0 : Hash(Link.ToString()));
        }
    }
}
