/*
 * Pairs a callback type, serialized by its enum name, with a free-text reference.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class CallbackRequest
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public CallbackType CallbackType { get; set; }
        public string Reference { get; set; }
    }
}
