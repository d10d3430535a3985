/*
 * A message on a claim, with class and message codes, a severity, and full and short text.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class ClaimMessage
    {
        public string MessageClassCode { get; set; }

        public string MessageCode { get; set; }

        /// <summary>
        /// Severity is read and written in JSON as the enum member's name, not its number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public MessageSeverity Severity { get; set; }

        public string Text { get; set; }

        public string ShortText { get; set; }
    }
}
