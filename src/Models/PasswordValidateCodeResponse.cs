/*
 * Pairs a token with a code status that JSON reads and writes as the enum member's name.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class PasswordValidateCodeResponse
    {
        public string Token { get; set; }
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public PasswordCodeStatus CodeStatus { get; set; }
    }
}
