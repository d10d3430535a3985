/*
 * Maps an error response body with JSON keys message, error and mfaToken onto three plain string
 * properties.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class ApiError
    {
        [JsonPropertyName("message")]
        public string Message { get; set; }

        [JsonPropertyName("error")]
        public string Error { get; set; }
     
        [JsonPropertyName("mfaToken")]
        public string MfaToken { get; set; } 
    }
}
