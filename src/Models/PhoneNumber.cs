using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class PhoneNumber
    {
        public string Number { get; set; }
        /// <summary>
        /// Read and written as the enum member's name.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public PhoneNumberType Type { get; set; }
    }
}
