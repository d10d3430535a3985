/*
 * One attachment entry on an inbox message, with its id, display name and type.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class InboxMessageAttachment
    {
        public string AttachmentId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// JsonStringEnumConverter reads and writes Type as the enum member's name rather than its
        /// number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public InboxMessageAttachmentType Type { get; set; }
    }
}
