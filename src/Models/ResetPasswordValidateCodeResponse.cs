using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class ResetPasswordValidateCodeResponse
    {
        /// <summary>
        /// Set only when the code is valid; it authorises the password change.
        /// </summary>
        public string Token { get; set; }
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ResetPasswordCodeStatus CodeStatus { get; set; }
    }
}
